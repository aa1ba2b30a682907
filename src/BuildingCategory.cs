using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Category tab for the shop: one active at a time, showing how many buildings of its type can
/// still be built.
/// </summary>
public class BuildingCategory : GUIItem {

    public delegate void EventHandler ();
    /// <summary>
    /// Shared by every category; invoked after the filter changes.
    /// </summary>
    public static EventHandler onPress;

	/// <summary> Current catery </summary>
	public Category category;
	[HideInInspector] public bool active;

	[SerializeField] private UILabel label;
	[SerializeField] private UIPanel viewPanel;

	[SerializeField] private TweenAlpha		highlightTweener;
	[SerializeField] private TweenScale		buttonScaleTweener;
	[SerializeField] private TweenColor		iconColorTweener;

	private static Category defaultCategory = Category.Army;
	public static Category activeFilter = Category.Army;	// available category in GUI
	
	public static List<BuildingCategory> categories = new List<BuildingCategory>(); // List of categories.

	/// <summary>
	/// Adds all BuildingCategories to the categories list
	/// </summary>
	private void Awake ()
	{
		// Registers in the shared list that Press walks to deactivate the others.
		categories.Add (this);
	}

	private void OnDestroy ()
	{
		// Clears the whole shared list when any single category is destroyed.
		categories.Clear ();
	}
	
	/// <summary>
	/// Called when the categories are enabled and sets up all available categories
	/// </summary>
	void OnEnable ()
	{
		viewPanel.alpha = 1;

		// Each enable resets the filter to the default category, so reopening always starts on it.
		activeFilter = defaultCategory;
		
		active = category == defaultCategory;
		
		if (active)        // Is this category the activeFilter?
		{
			highlightTweener.PlayForward ();
			buttonScaleTweener.PlayForward ();
			iconColorTweener.PlayForward ();
		}
		
		else 
		{
			highlightTweener.PlayReverse ();
			buttonScaleTweener.PlayReverse ();
			iconColorTweener.PlayReverse ();
		}


		// Example: two types allowing 3 and 2, owning 1 of the first, gives 4.
		int available = 0;
		List<CityBuildingData> cbdList = Item.GetAll<CityBuildingData>();

		// Character building (CB)
		List<PBuilding> cbList = PItem.GetAll<PBuilding>();

		foreach (CityBuildingData cbd in cbdList)
		{
			if (cbd.category == this.category)
			{
				available += cbd.amountAvailable;

				foreach (PBuilding pb in cbList)
				{
					if(pb.id == cbd.ID)
					{
						available--;
					}
				}
			}
		}

		// Zero or negative hides the counter.
		if (available <= 0)
			NGUITools.SetActive (label.gameObject, false);

		else
		{
			NGUITools.SetActive (label.gameObject, true);
			// Localize reloads the template before formatting, keeping {0} intact on repeated
			// enables.
			label.Localize ();
			label.text = string.Format (label.text, available.ToString ());
		}
	}
	
	/// <summary> Play tween animations and activate category. </summary>
	public void Press ()
	{
		// Ignores presses on an already active tab or while animating.
		if (animation.isPlaying || active)
			return;

		foreach (BuildingCategory c in categories)
		{
			if (c != this && c.active)
				c.Deactivate ();
		}

		// Restarts the routine so a fast second press does not run two transitions.
		StopCoroutine ("PressRoutine");
		StartCoroutine ("PressRoutine");
	}
	
	/// <summary>
	/// category press change routine. 
	/// </summary>
	/// <returns>
	/// The routine.
	/// </returns>
	private IEnumerator PressRoutine ()
	{
		viewPanel.animation.PlayForward ("ViewPanelFade"); 	// transition of categories
        Activate();

		// Wait for the end of the transition
		while (viewPanel.animation.isPlaying)
			yield return null;

		// The filter switches only while the panel is faded out, so the content changes unseen.
		activeFilter = category;
        if (onPress != null)
            onPress ();

        viewPanel.animation.PlayBackward("ViewPanelFade");
	}
	
	/// <summary> Activates itself. </summary>
	public void Activate ()
	{
		active = true;
		
		highlightTweener.PlayForward ();
		buttonScaleTweener.PlayForward ();
		iconColorTweener.PlayForward ();
	}
	
	/// <summary> Deactivates itself. </summary>
	public void Deactivate ()
	{
		active = false;
		
		highlightTweener.PlayReverse ();
		buttonScaleTweener.PlayReverse ();
		iconColorTweener.PlayReverse ();
	}
}
