using UnityEngine;

/// <summary>
/// Base of the mage tower's spell icons: the spell's sprite, whether it is available, and the
/// handler of the icon's button.
/// </summary>
public class SpellIcon : GUIItem
{
	public delegate void EventHandler (int index);

	[SerializeField] protected UI2DSprite	icon;
	[SerializeField] protected GameObject	availableFold;		// Shown while the spell can be used.
	[SerializeField] protected GameObject	unavailableFold;	// Shown while the spell is locked.

	protected bool			available;
	protected EventHandler	onSpellButton;
}
