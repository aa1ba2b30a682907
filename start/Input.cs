// The start's part of the player's input: a tap on the screen, a key, and a press on a GUI button,
// each as the device and NGUI would deliver it.
using System;
using UnityEngine;

public static partial class Host
{
	/// <summary>
	/// Runs one command line of the player's: press, key or tap.
	/// </summary>
	public static void Command(string line)
	{
		string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if(words.Length == 2 && words[0] == "press")
			Press(words[1]);
		else if(words.Length == 2 && words[0] == "key")
			Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1]));
		else if(words.Length == 3 && words[0] == "tap")
			Tap(new Vector3(float.Parse(words[1]), float.Parse(words[2]), 0f));
		else if(words.Length > 0)
			Debug.Log("Commands: press <button>, key <KeyCode>, tap <x> <y>");
	}

	/// <summary>
	/// Presses the active GUI button of that name, as NGUI sends OnClick to it.
	/// </summary>
	public static bool Press(string button)
	{
		foreach(UIButton b in UnityEngine.Object.FindObjectsOfType<UIButton>())
		{
			if(b.name == button)
			{
				b.gameObject.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
				return true;
			}
		}
		Debug.Log("No button " + button);
		return false;
	}

	/// <summary>
	/// A press and release of the mouse at that screen point, over two frames.
	/// </summary>
	public static void Tap(Vector3 screenPoint)
	{
		Input.SetMouse(screenPoint, true);
		Engine.Step();
		Input.SetMouse(screenPoint, false);
		Engine.Step();
	}

	/// <summary>
	/// A tap on the point of the world, through the main camera.
	/// </summary>
	public static void Tap(Transform target)
	{
		Tap(Camera.main.WorldToScreenPoint(target.position));
	}
}
