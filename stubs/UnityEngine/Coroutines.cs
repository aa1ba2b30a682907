// Stand-in for Unity's engine (UnityEngine): what a coroutine can yield, and WWW, a web request that a
// coroutine waits for, with WWWForm, the fields of a POST.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal string name;
		internal object wait;
		internal int frame;
		internal int stamp;
		internal bool done;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		internal float resumeAt;

		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	/// <summary>The fields of a POST, sent url-encoded as a web form sends them.</summary>
	public sealed class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value)
		{
			fields.Add(new KeyValuePair<string, string>(fieldName, value));
		}
	}

	/// <summary>A GET request, or a POST with a form; done when the answer or the error has come.</summary>
	public sealed class WWW
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
		readonly Task<string> request;

		public WWW(string url)
		{
			request = Fetch(() => client.GetAsync(url));
		}

		public WWW(string url, WWWForm form)
		{
			request = Fetch(() => client.PostAsync(url, new FormUrlEncodedContent(form.fields)));
		}

		static async Task<string> Fetch(Func<Task<HttpResponseMessage>> send)
		{
			HttpResponseMessage response = await send().ConfigureAwait(false);
			response.EnsureSuccessStatusCode();
			return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
		}

		public bool isDone { get { return request.IsCompleted; } }
		public string text { get { return request.Status == TaskStatus.RanToCompletion ? request.Result : ""; } }
		public string error { get { return request.IsFaulted ? request.Exception.GetBaseException().Message : null; } }
	}
}
