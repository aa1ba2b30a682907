using UnityEngine;
using System;

/// <summary>
/// Spell icon for a picked spell; its button reports the index back through the cancel handler.
/// </summary>
public class AvailableSpellIcon : SpellIcon
{
	[SerializeField] private GameObject emptyFold;
	public UILabel requirementLabel;
	private int id;

	/// <summary>
	/// Sets the specified index.
	/// </summary>
	/// <param name='index'>Index.</param>
	/// <param name='available'>If set to <c>true</c> available.</param>
	/// <param name='icon'>Icon.</param>
	/// <param name='cancelFunc'>Cancel func.</param>
	public void Set(int index, bool available, Sprite icon, EventHandler cancelFunc, int id)
	{
		this.index = index;
		this.id = id;
		this.available = available;
		this.icon.sprite2D = icon;
		onSpellButton = cancelFunc;
		
		// A null icon leaves the slot showing the empty look instead of the available one.
		bool hide = icon == null;
		NGUITools.SetActive (availableFold, available && !hide);
		NGUITools.SetActive (unavailableFold, !available);
		// The empty fold shows whenever the slot is available, beneath any icon.
		NGUITools.SetActive (emptyFold, available);
	}
	
    /// <summary>
    /// Cancel button. Calls the Cancel Function if it exits.
    /// </summary>
    public void CancelButton()
    {
        if (onSpellButton != null)
            onSpellButton (index);
    }

    /// <summary>
    /// Plays the animation for this icon when it appears.
    /// </summary>
    public void PlayAppearAnimation ()
    {
        // Plays the default clip of the attached Animation component.
        animation.Play ();
    }
}
