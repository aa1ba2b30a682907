using UnityEngine;

/// <summary>
/// Spell icon in the mage tower's list of known spells. Its button adds the spell to a slot and its
/// info button shows the spell; both handlers get the spell's id.
/// </summary>
public class KnownSpellIcon : SpellIcon
{
	public UI2DSprite activeSprite;		// Marks a spell that sits in one of the slots.
	[SerializeField] private UIButton button;
	[SerializeField] private UIButton infoButton;

	private EventHandler onInfo;
	private int spellId;

	private void Awake ()
	{
		button.onClick.Add (new EventDelegate (this, "AddButton"));
		infoButton.onClick.Add (new EventDelegate (this, "InfoButton"));
	}

	/// <summary>
	/// Sets the icon. A locked spell is shown with its inactive sprite and null handlers.
	/// </summary>
	public void Set (int index, bool available, Sprite icon, EventHandler onInfo, EventHandler onAdd, bool selected, int spellId)
	{
		this.index = index;
		this.available = available;
		this.icon.sprite2D = icon;
		this.onInfo = onInfo;
		onSpellButton = onAdd;
		this.spellId = spellId;

		NGUITools.SetActive (availableFold, available);
		NGUITools.SetActive (unavailableFold, !available);
		activeSprite.enabled = selected;
	}

	private void AddButton ()
	{
		if (onSpellButton != null)
			onSpellButton (spellId);
	}

	private void InfoButton ()
	{
		if (onInfo != null)
			onInfo (spellId);
	}
}
