// Stand-in for the NGUI library: UICamera's hovered object, which the host sets, UICursor and UIInput.
using System.Collections.Generic;
using UnityEngine;

/// <summary>NGUI's event camera: it sends OnClick and the drag messages to the object under the touch.</summary>
public static class UICamera
{
	/// <summary>The UI object under the mouse or touch; the host sets it, null when there is none.</summary>
	public static GameObject hoveredObject;
}

/// <summary>The sprite that follows the cursor, as while an item is dragged.</summary>
public static class UICursor
{
	static Sprite sprite;

	/// <summary>Shows the sprite at the cursor; null shows none.</summary>
	public static void Set(Sprite value)
	{
		sprite = value;
	}
}

/// <summary>A text field: its label's text, the default until the player types, handed on to its onSubmit delegates.</summary>
public class UIInput : MonoBehaviour
{
	public UILabel label;

	public string value { get { return label.text; } set { label.text = value; } }
	public List<EventDelegate> onSubmit = new List<EventDelegate>();

	/// <summary>Sends the text, as the field does when the player presses Enter.</summary>
	public void Submit()
	{
		foreach(EventDelegate d in onSubmit.ToArray())
			d.Execute();
	}
}
