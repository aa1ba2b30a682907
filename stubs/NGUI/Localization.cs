// Stand-in for the NGUI library: Localization (no text file, so a key is its own text) and UILocalize.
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

	/// <summary>The text of the key in the current language; with no text loaded, the key itself.</summary>
	public static string Get(string key)
	{
		return key;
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
