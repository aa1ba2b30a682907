using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

/// <summary>
/// The game's client of its server: the version check, PvP opponents and their profiles, battle
/// results, the rating table and the player's own profile. Each call is a coroutine over WWW that
/// its caller starts; answers come back through the callbacks and events below. The server's address
/// is a setting (the "serverUrl" key of the Settings data file).
/// </summary>
public static class DataTransfer
{
	/// <summary>The client's version; the server tells whether it still accepts it.</summary>
	public const int version = 1;

	/// <summary>Gets the raided player's profile string (Attack).</summary>
	public static event Action<string> OnReciveProfile;
	/// <summary>Gets the number of players in the rating (GetRatingCount).</summary>
	public static Action<int> OnReciveRatingCount;
	/// <summary>Gets the rows of a rating page (GetRatingTable).</summary>
	public static Action<PvpInfo[]> OnReciveRatingTab;

	private static string url;
	// The opponent of the last Attack, whose battle EndGame reports.
	private static string enemy;

	// Rating rows map their JSON keys onto PvpInfo's fields.
	private static readonly JsonSerializerOptions rowOptions = new JsonSerializerOptions { IncludeFields = true };

	/// <summary>
	/// The server's address, read once from the Settings data file; a test may set another.
	/// </summary>
	public static string serverUrl
	{
		get
		{
			if (url == null)
			{
				TextAsset settings = Resources.Load("Settings") as TextAsset;
				url = JsonDocument.Parse(settings.text).RootElement.GetProperty("serverUrl").GetString();
			}
			return url;
		}
		set { url = value; }
	}

	/// <summary>
	/// Tells whether the server accepts this client's version; false too when it cannot be reached.
	/// A server that no longer accepts it has the update popup shown.
	/// </summary>
	public static IEnumerator CheckVersion(Action<bool> result)
	{
		WWW www = new WWW(serverUrl + "/version?v=" + version);
		yield return www;
		bool answered = !Failed(www, "CheckVersion");
		bool accepted = answered && Answer(www).GetProperty("accepted").GetBoolean();
		if (answered && !accepted)
			PopupGUI.instance.ShowUpdateMenu(null, null);
		result(accepted);
	}

	/// <summary>
	/// Sends the saved profile, with the name, avatar and ratings that the tables show, so that
	/// other players can raid it.
	/// </summary>
	public static IEnumerator SendProfile(string profile)
	{
		WWWForm form = new WWWForm();
		form.AddField("udid", Static.GetUniqueID());
		form.AddField("name", PPlayer.name ?? string.Empty);
		// The avatar is the hero the player picked: 0 the champion, 1 the enchantress.
		form.AddField("avatar", PPlayer.man ? "0" : "1");
		form.AddField("elo", Rating(ResourceType.RatingPvP).ToString());
		form.AddField("td", Rating(ResourceType.RatingTD).ToString());
		form.AddField("profile", profile);
		WWW www = new WWW(serverUrl + "/profile", form);
		yield return www;
		Failed(www, "SendProfile");
	}

	/// <summary>
	/// Asks for an opponent whose rating is near elo, for the given PvP slot; no answer when the
	/// server has nobody to offer.
	/// </summary>
	public static IEnumerator GetEnemyInfo(int elo, int slot, Action<PvpInfo, int> result)
	{
		WWW www = new WWW(serverUrl + "/enemy?udid=" + Uri.EscapeDataString(Static.GetUniqueID()) + "&elo=" + elo);
		yield return www;
		if (!Failed(www, "GetEnemyInfo"))
			result(JsonSerializer.Deserialize<PvpInfo>(www.text, rowOptions), slot);
	}

	/// <summary>
	/// Fetches the profile of the player to raid (or to look at) and hands it to OnReciveProfile.
	/// </summary>
	public static IEnumerator Attack(string enemyUdid)
	{
		enemy = enemyUdid;
		WWW www = new WWW(serverUrl + "/profile?udid=" + Uri.EscapeDataString(enemyUdid));
		yield return www;
		if (!Failed(www, "Attack") && OnReciveProfile != null)
			OnReciveProfile(www.text);
	}

	/// <summary>
	/// Reports the raid's result: stars, own losses and the share of the loot taken. The server
	/// answers the player's new PvP rating.
	/// </summary>
	public static IEnumerator EndGame(int stars, SwagInfo swag)
	{
		List<Dictionary<string, int>> casualties = new List<Dictionary<string, int>>();
		foreach (PUnitStack stack in swag.casulates)
		{
			casualties.Add(new Dictionary<string, int> { { "id", stack.id }, { "level", stack.level }, { "amount", stack.amount } });
		}
		Dictionary<string, float> loot = new Dictionary<string, float>();
		foreach (KeyValuePair<ResourceType, float> pair in swag.resources)
		{
			loot[pair.Key.ToString()] = pair.Value;
		}

		WWWForm form = new WWWForm();
		form.AddField("udid", Static.GetUniqueID());
		form.AddField("enemy", enemy);
		form.AddField("stars", stars.ToString());
		form.AddField("casualties", JsonSerializer.Serialize(casualties));
		form.AddField("loot", JsonSerializer.Serialize(loot));
		WWW www = new WWW(serverUrl + "/endgame", form);
		yield return www;
		if (!Failed(www, "EndGame"))
			Production.SetResource(ResourceType.RatingPvP, Answer(www).GetProperty("elo").GetInt32());
	}

	/// <summary>
	/// Asks how many players the rating holds; the answer goes to OnReciveRatingCount.
	/// </summary>
	public static IEnumerator GetRatingCount()
	{
		WWW www = new WWW(serverUrl + "/rating/count");
		yield return www;
		if (!Failed(www, "GetRatingCount") && OnReciveRatingCount != null)
			OnReciveRatingCount(Answer(www).GetProperty("count").GetInt32());
	}

	/// <summary>
	/// Asks for the rows of places min (from 1) up to max, max not included, of the PvP or the
	/// defense rating; the rows go to OnReciveRatingTab.
	/// </summary>
	public static IEnumerator GetRatingTable(int min, int max, bool pvpMode)
	{
		WWW www = new WWW(serverUrl + "/rating?min=" + min + "&max=" + max + "&pvp=" + (pvpMode ? 1 : 0));
		yield return www;
		if (!Failed(www, "GetRatingTable") && OnReciveRatingTab != null)
			OnReciveRatingTab(JsonSerializer.Deserialize<PvpInfo[]>(www.text, rowOptions));
	}

	/// <summary>
	/// Asks for the player's own place in the PvP or the defense rating.
	/// </summary>
	public static IEnumerator GetRatingPos(bool pvpMode, Action<int> myPlace)
	{
		WWW www = new WWW(serverUrl + "/rating/place?udid=" + Uri.EscapeDataString(Static.GetUniqueID()) + "&pvp=" + (pvpMode ? 1 : 0));
		yield return www;
		if (!Failed(www, "GetRatingPos"))
			myPlace(Answer(www).GetProperty("place").GetInt32());
	}

	private static int Rating(ResourceType type)
	{
		return PPlayer.resources.ContainsKey(type) ? PPlayer.resources[type] : 0;
	}

	private static JsonElement Answer(WWW www)
	{
		return JsonDocument.Parse(www.text).RootElement;
	}

	/// <summary>
	/// Logs a request that got no answer (no server, or the server had nothing to give).
	/// </summary>
	private static bool Failed(WWW www, string request)
	{
		if (www.error == null)
			return false;
		Debug.Log(request + ": " + www.error);
		return true;
	}
}
