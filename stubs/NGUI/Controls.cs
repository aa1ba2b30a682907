// Stand-in for the NGUI library: buttons, toggles, progress bars, sliders, grids, scroll views, typewriter.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>Runs its onClick delegates when its object is clicked (gets the OnClick message).</summary>
public class UIButton : MonoBehaviour
{
	public List<EventDelegate> onClick = new List<EventDelegate>();
	public Sprite normalSprite2D;

	// Sent by the UI camera to the object under the touch; a disabled button does nothing.
	void OnClick()
	{
		if(!enabled || onClick == null)
			return;
		foreach(EventDelegate d in onClick.ToArray())
		{
			if(d != null)
				d.Execute();
		}
	}
}

/// <summary>A checkbox or tab: on or off. Turning on a toggle of a group turns off the others of it.</summary>
public class UIToggle : MonoBehaviour
{
	static readonly List<UIToggle> toggles = new List<UIToggle>();

	[SerializeField] bool ticked;
	public int group;

	public bool value
	{
		get { return ticked; }
		set
		{
			ticked = value;
			Show();
			if(!value || group == 0)
				return;
			foreach(UIToggle other in toggles.ToArray())
			{
				if(other != this && other && other.group == group)
				{
					other.ticked = false;
					other.Show();
				}
			}
		}
	}

	// Shows or hides the objects that the toggle's UIToggledObjects lists.
	void Show()
	{
		UIToggledObjects objects = GetComponent<UIToggledObjects>();
		if(objects != null)
			objects.Set(ticked);
	}

	void Awake() { toggles.Add(this); }
	void OnDestroy() { toggles.Remove(this); }
}

/// <summary>The objects that the toggle on its object shows while it is on.</summary>
public class UIToggledObjects : MonoBehaviour
{
	public List<GameObject> activate = new List<GameObject>();

	internal void Set(bool state)
	{
		foreach(GameObject go in activate)
			NGUITools.SetActive(go, state);
	}
}

/// <summary>A bar filled to its value, from 0 to 1; the foreground widget is the filled part.</summary>
public class UIProgressBar : MonoBehaviour
{
	[SerializeField] float fill = 1f;

	public UIWidget foregroundWidget;

	public float value { get { return fill; } set { fill = Mathf.Clamp01(value); } }
}

/// <summary>A progress bar that the player can drag.</summary>
public class UISlider : UIProgressBar
{
}

/// <summary>Lays its active children out in cells, in their order.</summary>
public class UIGrid : MonoBehaviour
{
	public enum Arrangement { Horizontal, Vertical }

	public Arrangement arrangement = Arrangement.Horizontal;
	public float cellWidth = 200f;
	public float cellHeight = 200f;

	/// <summary>
	/// Puts the n-th active child at n cells from the grid's origin: to the right by cellWidth, or
	/// (vertical) down by cellHeight. Each child keeps its depth (z).
	/// </summary>
	public void Reposition()
	{
		int n = 0;
		foreach(Transform child in transform)
		{
			if(!child.gameObject.activeSelf)
				continue;
			float z = child.localPosition.z;
			child.localPosition = arrangement == Arrangement.Horizontal
				? new Vector3(cellWidth * n, 0f, z)
				: new Vector3(0f, -cellHeight * n, z);
			n++;
		}
	}
}

/// <summary>A scrolled area; its drag amount (0 to 1 on each axis) says where the content is scrolled to.</summary>
public class UIScrollView : MonoBehaviour
{
	[NonSerialized] Vector2 scrollPoint;

	/// <summary>Scrolls to the amount, kept within the content: 0 is the top left, 1 the bottom right.</summary>
	public void SetDragAmount(float x, float y, bool updateScrollbars)
	{
		scrollPoint = new Vector2(Mathf.Clamp01(x), Mathf.Clamp01(y));
	}

	/// <summary>Scrolls back to the top left.</summary>
	public void ResetPosition()
	{
		SetDragAmount(0f, 0f, false);
	}

	/// <summary>NGUI moves the scroll bars to the content here; there are none, and the content stays.</summary>
	public void UpdatePosition()
	{
	}
}

/// <summary>Marks a collider whose drags scroll its scroll view.</summary>
public class UIDragScrollView : MonoBehaviour
{
}

/// <summary>
/// Reveals its label's text a few characters a second. The label keeps its whole text, which the
/// game reads back; only the count of characters shown grows.
/// </summary>
public class TypewriterEffect : MonoBehaviour
{
	[SerializeField] int charsPerSecond = 20;
	[NonSerialized] float shownChars;

	/// <summary>Starts revealing the label's text again from its first character.</summary>
	public void ResetToBeginning()
	{
		shownChars = 0f;
	}

	void Update()
	{
		UILabel label = GetComponent<UILabel>();
		if(label != null && shownChars < label.text.Length)
			shownChars = Mathf.Min(label.text.Length, shownChars + charsPerSecond * Time.deltaTime);
	}
}
