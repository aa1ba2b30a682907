// Stand-in for the NGUI library: Localization (the texts of the game's Localization file, and a key
// that it lacks as its own text) and UILocalize.
using System.Collections.Generic;
using UnityEngine;

public static class Localization
{
	// The languages of the game's localization, in its order: the game takes the second for Russian.
	static readonly string[] languages = { "English", "Russian" };

	public static string[] knownLanguages { get { return languages; } }

	/// <summary>
	/// The current language, kept in PlayerPrefs as its index under "Language"; the first known one
	/// until one is set. Setting another known language sends OnLocalize to every active object.
	/// </summary>
	public static string language
	{
		get
		{
			int index = PlayerPrefs.HasKey("Language") ? PlayerPrefs.GetInt("Language") : 0;
			return index >= 0 && index < languages.Length ? languages[index] : languages[0];
		}
		set
		{
			int index = System.Array.IndexOf(languages, value);
			if(index < 0)
				return;
			bool changed = language != value;
			PlayerPrefs.SetInt("Language", index);
			if(changed)
				Broadcast("OnLocalize");
		}
	}

	// The texts of each key, by language, as the Localization file gives them, read at the first need.
	static readonly Dictionary<string, Dictionary<string, string>> texts = new Dictionary<string, Dictionary<string, string>>();

	/// <summary>The text of the key in the current language; a key that the file lacks is its own text.</summary>
	public static string Get(string key)
	{
		if(texts.Count == 0)
			Load();
		Dictionary<string, string> text;
		string value;
		return key != null && texts.TryGetValue(key, out text) && text.TryGetValue(language, out value) ? value : key;
	}

	// NGUI's Localization file from the Resources, a CSV: the first line "KEY" and the languages,
	// then a line for each key with its text in each.
	static void Load()
	{
		TextAsset file = Resources.Load("Localization") as TextAsset;
		if(file == null)
			return;
		string[] lines = file.text.Replace("\r", "").Split('\n');
		string[] header = lines[0].Split(',');
		for(int i = 1; i < lines.Length; i++)
		{
			string[] values = lines[i].Split(',');
			if(values.Length < 2)
				continue;
			var text = texts[values[0]] = new Dictionary<string, string>();
			for(int l = 1; l < values.Length && l < header.Length; l++)
				text[header[l]] = values[l];
		}
	}

	static void Broadcast(string message)
	{
		foreach(Transform t in Object.FindObjectsOfType(typeof(Transform)))
		{
			if(t != null && t.gameObject.activeInHierarchy)
				t.gameObject.SendMessage(message, SendMessageOptions.DontRequireReceiver);
		}
	}
}

/// <summary>Gives its object's label the localized text of <see cref="key"/>.</summary>
public class UILocalize : MonoBehaviour
{
	public string key;

	/// <summary>Sets the label's text to the key's text; a label with no key keeps its text.</summary>
	public void Localize()
	{
		UILabel label = GetComponent<UILabel>();
		if(label != null && !string.IsNullOrEmpty(key))
			label.text = Localization.Get(key);
	}

	// Sent when the language changes.
	void OnLocalize()
	{
		Localize();
	}
}
