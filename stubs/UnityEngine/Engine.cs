// Stand-in for Unity's engine (UnityEngine): the host side that Unity's player would be. It keeps the
// live objects, calls the messages by name, runs coroutines, Invoke and animations, steps the frames,
// and loads the scenes and prefabs that the host (the start, or a test) registers in code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
		internal static readonly List<PendingInvoke> invokes = new List<PendingInvoke>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<MonoBehaviour> active = new List<MonoBehaviour>();
		internal static readonly List<IAnimated> playing = new List<IAnimated>();
		internal static int suspended;
		internal static int buildingAssets;
		static int yieldStamp;

		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static readonly List<string> sceneOrder = new List<string>();
		internal static readonly Dictionary<string, Object> prefabs = new Dictionary<string, Object>();
		internal static readonly Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();
		internal static string pendingLevel;
		internal static bool quitRequested;

		/// <summary>Application.Quit has been called.</summary>
		public static bool quitting { get { return quitRequested; } }

		/// <summary>The project's layer names by index, as its settings give them.</summary>
		public static string[] layerNames = NewLayerNames();

		/// <summary>Where the log goes; errors are kept in <see cref="errors"/> too.</summary>
		public static TextWriter output = Console.Out;
		public static readonly List<string> errors = new List<string>();

		internal class PendingInvoke
		{
			public MonoBehaviour target;
			public string method;
			public float time;
		}

		static string[] NewLayerNames()
		{
			var names = new string[32];
			names[0] = "Default";
			names[1] = "TransparentFX";
			names[2] = "Ignore Raycast";
			names[4] = "Water";
			names[5] = "UI";
			return names;
		}

		#region host

		public static void RegisterScene(string name, Action build)
		{
			if(!scenes.ContainsKey(name))
				sceneOrder.Add(name);
			scenes[name] = build;
		}

		/// <summary>
		/// Builds a prefab: what build creates is an asset, with no messages, until it is instantiated.
		/// </summary>
		public static GameObject RegisterPrefab(string name, Action<GameObject> build)
		{
			buildingAssets++;
			GameObject prefab;
			try
			{
				prefab = new GameObject(name);
				build(prefab);
			}
			finally
			{
				buildingAssets--;
			}
			prefabs[name] = prefab;
			return prefab;
		}

		/// <summary>Loads the first scene; Unity sends no OnLevelWasLoaded for it.</summary>
		public static void Start(string firstScene)
		{
			LoadNow(firstScene, false);
		}

		/// <summary>Runs frames until Application.Quit or until the frame limit.</summary>
		public static void Run(int maxFrames = int.MaxValue)
		{
			for(int i = 0; i < maxFrames && !quitRequested; i++)
				Step();
		}

		/// <summary>Runs frames for the given game time.</summary>
		public static void Run(float seconds)
		{
			float end = Time.time + seconds;
			while(Time.time < end - Time.deltaTime * 0.5f && !quitRequested)
				Step();
		}

		/// <summary>
		/// Forgets every object, scene, prefab and state, as a new start of the player; its random
		/// draws start over the same, so that a run that the host resets repeats.
		/// </summary>
		public static void Reset()
		{
			foreach(GameObject go in objects.ToArray())
			{
				if(go.transform.parent == null)
					go.DestroyNow();
			}
			foreach(Object o in prefabs.Values)
				o.destroyed = true;
			objects.Clear();
			destroyQueue.Clear();
			invokes.Clear();
			coroutines.Clear();
			active.Clear();
			playing.Clear();
			scenes.Clear();
			sceneOrder.Clear();
			prefabs.Clear();
			sprites.Clear();
			errors.Clear();
			layerNames = NewLayerNames();
			suspended = buildingAssets = 0;
			pendingLevel = null;
			quitRequested = false;
			Application.loadedLevelName = "";
			Time.time = 0f;
			Time.frameCount = 0;
			Input.Reset();
			Random.Reset();
		}

		#endregion

		#region frame

		public static void Step()
		{
			Time.frameCount++;
			Time.time += Time.deltaTime;
			Input.BeginFrame();

			RunStarts();
			ResumeCoroutines(c => c.wait is WaitForFixedUpdate);
			foreach(MonoBehaviour b in active.ToArray())
			{
				if(b.started && b.enabledCalled)
					Call(b, "Update");
			}
			foreach(PendingInvoke inv in invokes.ToArray())
			{
				if(inv.time <= Time.time)
				{
					invokes.Remove(inv);
					if(inv.target)
						Invoke(inv.target, inv.method, false, null);
				}
			}
			ResumeCoroutines(c => c.frame < Time.frameCount && IsDue(c.wait));
			foreach(IAnimated a in playing.ToArray())
				a.Advance(Time.deltaTime);
			RunStarts();
			foreach(MonoBehaviour b in active.ToArray())
			{
				if(b.started && b.enabledCalled)
					Call(b, "LateUpdate");
			}
			RunStarts();
			ResumeCoroutines(c => c.wait is WaitForEndOfFrame);

			foreach(var pair in destroyQueue.ToArray())
			{
				if(pair.Value <= Time.time)
				{
					destroyQueue.Remove(pair);
					Object.DestroyImmediate(pair.Key);
				}
			}
			Input.EndFrame();
			if(pendingLevel != null)
			{
				string level = pendingLevel;
				pendingLevel = null;
				LoadNow(level, true);
			}
		}

		/// <summary>
		/// Start runs before a behaviour's first Update, and for one made during the frame, before
		/// the frame's later phases, as Unity does.
		/// </summary>
		static void RunStarts()
		{
			foreach(MonoBehaviour b in active.ToArray())
			{
				if(!b.started && b.enabledCalled)
				{
					b.started = true;
					Call(b, "Start");
				}
			}
		}

		static bool IsDue(object wait)
		{
			if(wait is WaitForSeconds)
				return Time.time >= ((WaitForSeconds)wait).resumeAt;
			if(wait is WWW)
				return ((WWW)wait).isDone;
			// A coroutine that had ended before it was yielded lets the frame after go on.
			if(wait is Coroutine)
				return ((Coroutine)wait).done;
			return !(wait is WaitForFixedUpdate || wait is WaitForEndOfFrame);
		}

		#endregion

		#region scenes

		internal static void CheckScene(string name)
		{
			if(!scenes.ContainsKey(name))
				throw new ArgumentException("Level '" + name + "' couldn't be loaded because it has not been added to the build settings.");
		}

		static void LoadNow(string name, bool sendLoaded)
		{
			CheckScene(name);
			foreach(GameObject go in objects.ToArray())
			{
				if(go.transform.parent == null && !go.keepOnLoad)
					go.DestroyNow();
			}
			Application.loadedLevelName = name;
			suspended++;
			try
			{
				scenes[name]();
			}
			finally
			{
				suspended--;
			}
			foreach(GameObject go in objects.ToArray())
			{
				if(go.transform.parent == null)
					Refresh(go);
			}
			if(!sendLoaded)
				return;
			int level = sceneOrder.IndexOf(name);
			foreach(MonoBehaviour b in active.ToArray())
			{
				if(b.enabledCalled)
					Call(b, "OnLevelWasLoaded", true, level);
			}
		}

		#endregion

		#region activation

		/// <summary>The project's script execution order: scripts of a lower number wake before the others.</summary>
		public static readonly Dictionary<Type, int> executionOrder = new Dictionary<Type, int>();

		internal static void Awaken(GameObject go)
		{
			foreach(Component c in go.GetComponentsInChildren<Component>(true).Where(c => executionOrder.ContainsKey(c.GetType())).OrderBy(c => executionOrder[c.GetType()]))
				Refresh(c);
			Refresh(go);
		}

		internal static void Refresh(GameObject go)
		{
			if(suspended > 0 || go.isAsset)
				return;
			foreach(Component c in go.components.ToArray())
				Refresh(c);
			foreach(Transform child in go.transform.children.ToArray())
				Refresh(child.gameObject);
		}

		/// <summary>Brings the messages that a component has had in line with its state.</summary>
		internal static void Refresh(Component c)
		{
			if(suspended > 0 || c.destroyed || c.gameObject.isAsset)
				return;
			var mb = c as MonoBehaviour;
			if(!c.gameObject.activeInHierarchy)
			{
				SetEnabled(c, false);
				if(mb != null)
					StopCoroutines(mb, null);
				return;
			}
			if(!c.awoken)
			{
				c.awoken = true;
				Call(c, "Awake");
				if(c.destroyed || !c.gameObject.activeInHierarchy)
					return;
			}
			SetEnabled(c, !(c is Behaviour) || ((Behaviour)c).enabled);
		}

		static void SetEnabled(Component c, bool value)
		{
			if(c.enabledCalled == value)
				return;
			c.enabledCalled = value;
			var mb = c as MonoBehaviour;
			if(mb != null)
			{
				if(value)
					active.Add(mb);
				else
					active.Remove(mb);
			}
			Call(c, value ? "OnEnable" : "OnDisable");
		}

		#endregion

		#region messages

		static readonly Dictionary<Tuple<Type, string>, MethodInfo[]> methodCache = new Dictionary<Tuple<Type, string>, MethodInfo[]>();

		static MethodInfo[] FindMethods(Type type, string name)
		{
			var key = Tuple.Create(type, name);
			if(!methodCache.TryGetValue(key, out MethodInfo[] found))
			{
				var list = new List<MethodInfo>();
				for(Type t = type; t != null && t != typeof(object); t = t.BaseType)
				{
					list.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.Where(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition));
				}
				found = list.ToArray();
				methodCache[key] = found;
			}
			return found;
		}

		/// <summary>
		/// Calls the method of that name, public or not, with the value where it takes one. An
		/// IEnumerator that a MonoBehaviour's message returns runs as a coroutine.
		/// </summary>
		internal static void Call(Component target, string name, bool hasValue = false, object value = null)
		{
			object result = Invoke(target, name, hasValue, value);
			if(result is IEnumerator && target is MonoBehaviour && !target.destroyed)
				StartCoroutine((MonoBehaviour)target, (IEnumerator)result, null);
		}

		internal static bool HasMethod(object target, string name)
		{
			return FindMethods(target.GetType(), name).Length > 0;
		}

		/// <summary>Returns what the method returns; an exception in it is logged, as Unity does.</summary>
		internal static object Invoke(object target, string name, bool hasValue, object value)
		{
			MethodInfo[] methods = FindMethods(target.GetType(), name);
			if(methods.Length == 0)
				return null;
			MethodInfo m = methods.FirstOrDefault(x => x.GetParameters().Length == (hasValue ? 1 : 0)) ?? methods[0];
			ParameterInfo[] ps = m.GetParameters();
			object[] args = null;
			if(ps.Length == 1)
			{
				Type pt = ps[0].ParameterType;
				object v = value;
				if(v != null && !pt.IsInstanceOfType(v) && v is IConvertible && (pt.IsPrimitive || pt.IsEnum))
					v = pt.IsEnum ? Enum.ToObject(pt, v) : Convert.ChangeType(v, pt);
				args = new[] { v ?? (pt.IsValueType ? Activator.CreateInstance(pt) : null) };
			}
			try
			{
				return m.Invoke(target, args);
			}
			catch(TargetInvocationException e)
			{
				LogException(e.InnerException);
				return null;
			}
		}

		/// <summary>Sends the message to every active behaviour, as the application's messages are sent.</summary>
		internal static void SendToAll(string name, bool hasValue = false, object value = null)
		{
			foreach(MonoBehaviour b in active.ToArray())
				Call(b, name, hasValue, value);
		}

		internal static void SendMessage(GameObject go, string name, bool hasValue, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach(Component c in go.components.ToArray())
			{
				if(c.destroyed || !HasMethod(c, name))
					continue;
				received = true;
				Call(c, name, hasValue, value);
			}
			if(!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + name + " has no receiver!");
		}

		internal static void LogException(Exception e)
		{
			Debug.LogError(e.ToString());
		}

		#endregion

		#region coroutines

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
		{
			if(!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var co = new Coroutine { owner = owner, routine = routine, name = name };
			coroutines.Add(co);
			Advance(co);
			return co;
		}

		static void Advance(Coroutine co)
		{
			if(co.done)
				return;
			bool more;
			try
			{
				more = co.routine.MoveNext();
			}
			catch(Exception e)
			{
				LogException(e);
				more = false;
			}
			if(co.done)
				return;
			if(!more)
			{
				co.done = true;
				coroutines.Remove(co);
				foreach(Coroutine parent in coroutines.ToArray())
				{
					if(parent.wait == co)
						Advance(parent);
				}
				return;
			}
			co.wait = co.routine.Current;
			co.frame = Time.frameCount;
			co.stamp = ++yieldStamp;
			if(co.wait is WaitForSeconds)
				((WaitForSeconds)co.wait).resumeAt = Time.time + ((WaitForSeconds)co.wait).seconds;
		}

		static void ResumeCoroutines(Func<Coroutine, bool> due)
		{
			int stamp = yieldStamp;
			foreach(Coroutine co in coroutines.ToArray())
			{
				if(!co.done && co.stamp <= stamp && due(co))
					Advance(co);
			}
		}

		internal static void StopCoroutines(MonoBehaviour owner, string name)
		{
			foreach(Coroutine co in coroutines.ToArray())
			{
				if(co.owner == (object)owner && (name == null || co.name == name))
				{
					co.done = true;
					coroutines.Remove(co);
				}
			}
		}

		#endregion
	}

	internal interface IAnimated
	{
		void Advance(float deltaTime);
	}
}
