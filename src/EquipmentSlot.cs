using UnityEngine;

/// <summary>
/// Inventory slot with active and inactive looks; inactive slots show a requirement text instead of
/// the level.
/// </summary>
public class EquipmentSlot : InventorySlot
{
	[SerializeField] private GameObject	inactiveGameObject;
	[SerializeField] private GameObject	activeGameObject;
	[SerializeField] private UILabel	inactiveLabel;

	/// <summary>
	/// Hides the inherited onClick, so the base OnClick never sees handlers set here.
	/// </summary>
	public EventHandler onClick;

	/// <summary> Sets the equipment slot. </summary>
	/// <param name='icon'> Icon. </param>
	public void Set (Sprite icon, int level, Bag bag, bool active, EventHandler onClick = null)
	{
		this.onClick = onClick;

		NGUITools.SetActive(activeGameObject, active);
		NGUITools.SetActive(inactiveGameObject, !active);
		
		this.icon.enabled = true;
		this.icon.sprite2D = icon;
		this.bag = bag;

		// Level 0 or below shows no level label in either state.
		labelShowIntention = level > 0;

		if (labelShowIntention)
		{
			if (active)
			{
				label.enabled = true;
				label.text = "+" + level;
			}

			else 
			{
				// The localized requirement string takes the level as argument {0}.
				inactiveLabel.enabled = true;
				inactiveLabel.localize.key = "gui_hero_slotreq";
				inactiveLabel.Localize ();
				inactiveLabel.text = string.Format (inactiveLabel.text, level);
			}
		}

		else 
		{
			label.enabled = false;
			inactiveLabel.enabled = false;
		}
	}

	/// <summary>
	/// Unity Event function for On Click (Must be public).
	/// Invokes the onClick handler.
	/// </summary>
	public void OnClick ()
	{
		if (onClick != null)
			onClick (this);
	}
}
