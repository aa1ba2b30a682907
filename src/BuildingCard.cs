using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Card in a seemingly standard deck of cards that can be moused over to flip it back and forth.
/// Contains a building with it's icon and availablity in all_default mode.
/// Containes it's name and description in info mode.
/// Used in the building GUIs shop, armory, forge and instituteofmagic.
/// </summary>
public class BuildingCard : GUIItem 
{
	public delegate void EventHandler (int index);
	protected EventHandler onPress;

	[SerializeField] public UI2DSprite	icon;			// Sprite showing the buildings icon.
	[SerializeField] public UI2DSprite	islandSprite;	// Background sprite of the cards island.
	[SerializeField] public UI2DSprite	backgroundSprite;	// The sprite of the cards background.
	[SerializeField] public UI2DSprite	priceBackgroundSprite; // The background of the price label in non-info mode.
	[SerializeField] public UI2DSprite	timeSprite;		// The sprite of the cards timeer background.
	
	[SerializeField] protected Sprite	backSprite;		// The sprite for the back of the cards.
	[SerializeField] protected Sprite	frontSprite;	// The sprite of the cards front.
	[SerializeField] protected UIButton	button;
	[SerializeField] protected UIButton	infoButton;
	[SerializeField] protected UILabel	nameLabel;
	[SerializeField] protected UILabel	infoLabel;
	[SerializeField] protected UILabel	limitLabel;
	[SerializeField] protected UILabel  requirementLabel;
	[SerializeField] protected UILabel	timeLabel;
	[SerializeField] protected UI2DSprite[]	priceSprites;
	[SerializeField] protected UILabel[]		priceLabels;
	
	
	[SerializeField] protected GameObject	frontFold;
	[SerializeField] protected GameObject	backFold;
	[SerializeField] protected GameObject	priceFold;
	[SerializeField] protected GameObject	timeFold;
	
	[SerializeField] protected Color inactiveColor;
	[SerializeField] protected Color descriptionInactiveColor;
	[SerializeField] protected Color descriptionActiveColor;

	[SerializeField] protected UIGrid priceGrid;
	
	protected bool _infoMode;
	public bool available{
		get;
		private set;
	}

	public bool infoMode
	{
		// The setter swaps the back and front faces together, keeping both in step.
		get { return this._infoMode; }
		private set {
			_infoMode = value;
			backgroundSprite.sprite2D = _infoMode ? backSprite : frontSprite;
			NGUITools.SetActive (frontFold, !_infoMode);
			NGUITools.SetActive (backFold, _infoMode);
			NGUITools.SetActive(infoButton.gameObject, !_infoMode);
			NGUITools.SetActive (priceFold, !_infoMode);
			NGUITools.SetActive (timeFold, _infoMode);
		}
	}

	/// <summary> Only happens when its enabled. </summary>
	private void OnEnable ()
	{
		// reset flip animation
		StartCoroutine (ResetAnimation ());
	}

	/// <summary> Resets the "BuildingCardFlip" animation to be played backwards, such as back card for now. </summary>
	/// <returns> Coroutine </returns>
	private IEnumerator ResetAnimation ()
	{
		string clip = "BuildingCardFlip";
		animation[clip].normalizedTime = 0;
		animation[clip].speed = -1;
		animation.Play (clip);

		yield return null;

		animation [clip].speed = 1;
		animation.Stop ();
	}

	/// <summary>
	/// Sets up the building card. Also sets it to the front side but doesn't play the animation.
	/// </summary>
	/// <param name='index'>An index that is used to know which card was pressed.</param>
	/// <param name='pressFunc'>A function to be called when the cards icon is pressed.</param>
	/// <param name='bd'>The <see ref="CityBuildingData">CityBuildingData</see> for the building.</param>
	public void Set (int index, EventHandler pressFunc, CityBuildingData bd)
	{
		// Counts owned buildings afresh on each Set; cost grows with the number owned.
		List<PBuilding> buildings = PItem.GetAll<PBuilding>();

		this.index = index;
		
		// Set texts
		nameLabel.text = Localization.Get (bd.ID + "_name");
		infoLabel.text = Localization.Get(bd.ID + "_description");
		// Localize first reloads the template so that Format below does not act on an already
		// formatted text.
		limitLabel.Localize ();
		
		// Local variables
		int amountHave = 0;
		int amountAvailable = bd.amountAvailable;
		
		// Set sprites
		icon.sprite2D = bd.activIcon;
		// buildingTime[0] is multiplied by 60 before being handed to the time label builder.
		timeLabel.text = GUIManager.BuildRequiredTimeLabel (bd.buildingTime[0] * 60);
		
		// Loop to find out how many buildings you have of this type
		foreach (PBuilding pb in buildings)
		{
			if (pb.id == bd.ID)
				amountHave++;
		}
		
		// Example: owning 2 of 3 allowed leaves it available; owning 3 does not.
		available = amountHave < amountAvailable;
		
		// :: LABELS
		infoLabel.color = available ? this.descriptionActiveColor : this.descriptionInactiveColor;
		limitLabel.text = string.Format(limitLabel.text, amountHave, bd.amountAvailable);	// limit label
		
		// :: If available
		if (available)
		{
			NGUITools.SetActive (requirementLabel.gameObject, false);
			NGUITools.SetActive (limitLabel.gameObject, true);
		}
		
		// : Not Available
		else
		{
			NGUITools.SetActive (requirementLabel.gameObject, true);
			
			// None owned yet: only the level requirement for the first one shows.
			if (amountHave == 0)
			{
				NGUITools.SetActive (limitLabel.gameObject, false);
				requirementLabel.localize.key = "gui_shop_requirement";
				requirementLabel.Localize ();
				requirementLabel.text = string.Format (requirementLabel.text, bd.firstAvailableAt);
			}
			
			else
			{
				NGUITools.SetActive (limitLabel.gameObject, true);
				// A result of 0 or less is taken to mean no further copies unlock, shown as maxed
				// out.
				int atCount = bd.moreAvailableAt (amountHave);
				
				if (atCount > 0)
				{
					requirementLabel.localize.key = "gui_shop_more_at";
					requirementLabel.Localize ();
					requirementLabel.text = string.Format (requirementLabel.text, atCount);
				}
				
				else 
				{				
					requirementLabel.localize.key = "gui_shop_maxed_out";
					requirementLabel.Localize ();
				}
			}
		}
		
		GUIManager.ToggleSpriteState (icon, available, inactiveColor);
		GUIManager.ToggleSpriteState (islandSprite, available, inactiveColor);
		GUIManager.ToggleSpriteState (priceBackgroundSprite, available, inactiveColor);
		GUIManager.ToggleSpriteState (backgroundSprite, available, inactiveColor);
		GUIManager.ToggleSpriteState (timeSprite, available, inactiveColor);
		// Precondition: at least two price sprites are assigned.
		GUIManager.ToggleSpriteState (priceSprites[0], available, inactiveColor);
		GUIManager.ToggleSpriteState (priceSprites[1], available, inactiveColor);

        // This is when the user clicks the button and is supposed to buy the building.
		onPress = pressFunc;
		// Resets to the front face without playing the flip animation.
		infoMode = false;
		// The button's normal sprite follows the face chosen above.
		button.normalSprite2D = backgroundSprite.sprite2D;
		GUIManager.BuildResourceList (Production.ResourceDictionaryToArray(bd.price[0]), priceSprites, priceLabels, priceGrid);
	}

	/// <summary> Unity event function for PressInteract(Needs to be public) that is either linked to icon or backgroundButton in Inspector. </summary>
	/// <remarks> Does either PressInfo or the onPress function depending on mode and availablity </remarks>
	public void PressInteract ()
	{
		// Presses are ignored while the card is flipping.
		if (animation.isPlaying)
			return;

		if (_infoMode)
			PressInfo ();

		else if (onPress != null && available)
			onPress (index);
	}
	
	/// <summary> Negates the info mode. Unity Event function(Needs to be public) for infoButton. </summary>
	public void PressInfo ()
	{
		if (animation.isPlaying)
			return;
			
		animation.Play ();
	}

	/// <summary> Toggles the info mode. </summary>
	public void ToggleInfoMode ()
	{
		// Negates through the property so all face objects switch too.
		infoMode = !infoMode;
	}
}
