using UnityEngine;

/// <summary>
/// An inventory slot in the users inventory.
/// </summary>
public class InventorySlot : DraggableGUIItem
{
	[SerializeField] public UI2DSprite	icon;
	[SerializeField] protected UILabel	label;
	protected bool labelShowIntention;

	[SerializeField] public Bag bag;

	public EventHandler onClick;
	
	/// <summary> Sets the <see cref="InventorySlot"/> .</summary>
	/// <param name='icon'> Icon. </param>
	/// <param name='level'> Level. </param>
	/// <param name='bag'>The bag that this <see cref="InventorySlot"/> come from.</param>
	/// <param name='onClick'>Evenhandler for OnClick.</param>
	public void Set (Sprite icon, int level, Bag bag, EventHandler onClick = null)
	{
		// Passing no handler clears any earlier one, so reused slots do not keep old callbacks.
		this.onClick = onClick;

		this.icon.enabled = true;
		this.icon.sprite2D = icon;
		this.bag = bag;

		labelShowIntention = level > 0;

		if (labelShowIntention)
		{
			label.enabled = true;
			label.text = "+" + level;
		}
		
		else 
			label.enabled = false;
	}

	/// <summary> Shows the icon and label if its suppposed to. </summary>
	public void Show ()
	{
		// The label is enabled only if the last Set asked for it.
		icon.enabled = true;

		if (labelShowIntention)
			label.enabled = true;
	}

	/// <summary> Hides the icon and the label. </summary>
	public void Hide ()
	{
		icon.enabled = false;
		label.enabled = false;
	}

	/// <summary>
	/// Unity Event function for On Click (Must be public).
	/// Invokes the onClick handler.
	/// </summary>
	public void OnClick ()
	{
		print ("OnClick");
		if (onClick != null)
			onClick (this);
	}
}
