using UnityEngine;

/// <summary>
/// Base of the building windows shown in the scroll menu. Its toggle is on while the window is
/// shown, and showing it refreshes its labels; the windows' toggles form one group, so showing a
/// window turns off the one shown before.
/// </summary>
public abstract class Window : MonoBehaviour
{
	public delegate void EventHandler();

	public UIToggle toggle;
	[SerializeField] protected GameObject fold;		// The window's panel, active while the window is shown.

	private static Window shownWindow;

	/// <summary>
	/// The building whose window is open: the building selected in the GUI manager.
	/// </summary>
	public static CityBuilding currentBuilding
	{
		get
		{
			return GUIManager.instance.currentBuilding;
		}
	}

	public virtual void Show()
	{
		// As in a toggle group, the other window only loses its toggle and panel; its Hide is not
		// called.
		if (shownWindow && shownWindow != this)
			shownWindow.SetShown(false);

		shownWindow = this;
		SetShown(true);
		RefreshLabels();
	}

	public virtual void Hide()
	{
		if (shownWindow == this)
			shownWindow = null;

		SetShown(false);
	}

	public abstract void RefreshLabels();

	private void SetShown(bool shown)
	{
		toggle.value = shown;
		NGUITools.SetActive(fold, shown);
	}
}
