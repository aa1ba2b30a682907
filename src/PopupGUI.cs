/*
 * Drives one modal popup layer with five panels: a shortage panel (also reused for the shop
 * transition and update prompts), audio settings, a character confirm, a text input and a unit
 * amount picker. Each Show method fills its panel's labels from localization keys, stores the
 * callbacks, and calls ShowPopup, which activates only that panel plus the fade backdrop and plays
 * the scale and alpha tweens forward. Buttons call Confirm, Cancel, ConfirmInput or
 * UnitRangeConfirm, which ignore clicks until the alpha tween is fully in and then reverse the
 * tweens. PopupScaleTweenerCallback deactivates everything once the scale tween is back at zero.
 */
using UnityEngine;
using System.Collections.Generic;

public class PopupGUI : MonoBehaviour
{
	/// <summary>
	/// Set in Awake and cleared in OnDestroy, so it is null before this component wakes and after
	/// it is destroyed.
	/// </summary>
	public static PopupGUI instance;

	public delegate void EventHandler();
	/// <summary>
	/// Confirm and Cancel read these two handlers and clear both before calling either one, so each
	/// handler runs at most once per shown popup.
	/// </summary>
	private EventHandler onConfirm;
	private EventHandler onCancel;

	/// <summary>
	/// Returning true lets ConfirmInput close the popup; returning false keeps it open for another
	/// try.
	/// </summary>
	public delegate bool InputEventHandler(string value);
	public delegate void RangeEventHandler(int amount);

	public RangeEventHandler onUnitRangeConfirm;
	public InputEventHandler onInputConfirm;

	[SerializeField]
	private TweenScale popupScaleTweener;

	[SerializeField]
	private TweenAlpha popupAlphaTweener;
	[SerializeField]
	private TweenAlpha fadeAlphaTweener;

	[SerializeField]
	private GameObject fadeGameObject;

	[SerializeField]
	private GameObject resourceShortageGameObject;
	[SerializeField]
	private UI2DSprite[] missingResourcesIcons;
	[SerializeField]
	private UILabel[] missingResourcesLabels;
	[SerializeField]
	private UIGrid missingResourcesGrid;
	[SerializeField]
	private UILabel buyButtonLabel;
	[SerializeField]
	private UILabel resourceShortageDescriptionLabel;
	[SerializeField]
	private UILabel resourceShortageTitleLabel;

	[SerializeField]
	private GameObject settingsGameObject;
	[SerializeField]
	private UI2DSprite sfxButtonSprite;
	[SerializeField]
	private UI2DSprite musicButtonSprite;
	[SerializeField]
	private UILabel sfxButtonLabel;
	[SerializeField]
	private UILabel musicButtonLabel;
	[SerializeField]
	private Sprite offSprite;
	[SerializeField]
	private Sprite onSprite;

	[SerializeField]
	private GameObject characterConfirmGameObject;
	[SerializeField]
	private Sprite[] characters;
	[SerializeField]
	private UILabel characterConfirmConfirmLabel;
	[SerializeField]
	private UILabel characterConfirmCancelLabel;
	[SerializeField]
	private UILabel characterConfirmDescriptionLabel;
	[SerializeField]
	private UI2DSprite characterConfirmCharacterSprite;

	[SerializeField]
	private GameObject inputRequestGameObject;
	[SerializeField]
	private UILabel inputRequestLabel;
	[SerializeField]
	private UILabel inputRequestConfirmLabel;
	[SerializeField]
	private UILabel inputRequestTitleLabel;
	[SerializeField]
	private UILabel inputRequestDescriptionLabel;

	[SerializeField]
	private GameObject unitRangeGameObject;
	[SerializeField]
	private UILabel unitRangeTitleLabel;
	[SerializeField]
	private UILabel unitRangeDescriptionLabel;
	[SerializeField]
	private UILabel unitRangeButtonLabel;
	[SerializeField]
	private UnitIcon unitRangeUnitIcon;
	[SerializeField]
	private UI2DSprite unitRangeTopSprite;
	[SerializeField]
	private UI2DSprite unitRangeButtonSprite;
	[SerializeField]
	private Sprite redTop;
	[SerializeField]
	private Sprite greenTop;
	[SerializeField]
	private Sprite redButton;
	[SerializeField]
	private Sprite greenButton;

	private CityMeleeData unitRangeCityMeleeData;
	/// <summary>
	/// The amount picker's value stays within unitRangeMin..unitRangeMax once Plus or Minus has
	/// run, because both clamp into that range.
	/// </summary>
	private int unitRangeCurrentAmount;
	private int unitRangeMin;
	private int unitRangeMax;
	/// <summary>
	/// NGUI color markup plus a sign, passed to the unit icon so the amount reads as an addition
	/// (green) or a removal (red).
	/// </summary>
	private string format;
	private RangeEventHandler onUnitRangeAmountChanged;

	// Instance

	private void Awake()
	{
		instance = this;

		// Starts with every panel and the fade backdrop inactive, so nothing shows until a Show
		// method calls ShowPopup.
		HidePopupInstant();
	}

	private void Start()
	{
		// Runs in Start, after every Awake has run, so the stored audio settings are applied to
		// SoundManager and the button labels at startup.
		InitializeSettings();
	}

	private void OnDestroy()
	{
		instance = null;
	}

	// Localize

	private void OnLocalize()
	{
		// These two labels get their keys from SetButtonState, so they are refreshed here when the
		// language changes.
		sfxButtonLabel.Localize();
		musicButtonLabel.Localize();
	}

	// Popup standard

	public void ShowResourceShortage(int buyPrice = 1, int[] missingResources = null, EventHandler confirmFunc = null, EventHandler cancelFunc = null)
	{
		// The shortage panel is shared by several prompts, and the parent of the missing-resources
		// grid is shown only by the two variants that list resources.
		NGUITools.SetActive(missingResourcesGrid.transform.parent.gameObject, true);

		resourceShortageTitleLabel.localize.key = "gui_resourceshortage_title_res";
		resourceShortageTitleLabel.Localize();

		resourceShortageDescriptionLabel.localize.key = "gui_resourceshortage_description_res";
		resourceShortageDescriptionLabel.Localize();
		// The localized description holds placeholders: {0} gets the raw gem price and {1} the
		// label built by GUIManager.BuildGemLabel.
		resourceShortageDescriptionLabel.text = string.Format(resourceShortageDescriptionLabel.text, buyPrice, GUIManager.BuildGemLabel(buyPrice));
		// The description sits higher here (42) than in the grid-less variants (22), because this
		// variant also shows the resource grid.
		resourceShortageDescriptionLabel.transform.localPosition = new Vector3(0f, 42f);

		buyButtonLabel.localize.key = "gui_resourceshortage_button_buy";
		buyButtonLabel.Localize();
		// The button text takes the gem icon as {0} and the price as {1}.
		buyButtonLabel.text = string.Format(buyButtonLabel.text, GUIManager.resourcesIcons[ResourceType.Gem], buyPrice);

		ShowPopup(resourceShortageGameObject);

		onCancel = cancelFunc;
		onConfirm = confirmFunc;

		GUIManager.BuildResourceList(missingResources, missingResourcesIcons, missingResourcesLabels, missingResourcesGrid);
	}

	public bool finishNowIsPending
	{
		get
		{
			// True only when the shortage panel is showing without the resource grid, which is the
			// case after ShowTimeShortage, the shop transition or the update menu.
			return resourceShortageGameObject.activeInHierarchy && !missingResourcesGrid.transform.parent.gameObject.activeInHierarchy;
		}
	}

	public void ShowTimeShortage(int buyPrice = 1, EventHandler confirmFunc = null, EventHandler cancelFunc = null, bool prevProduction = false)
	{
		NGUITools.SetActive(missingResourcesGrid.transform.parent.gameObject, false);

		resourceShortageTitleLabel.localize.key = "gui_resourceshortage_title_time";
		resourceShortageTitleLabel.Localize();

		// The prevProduction flag only chooses which description key is used; the title, price and
		// button stay the same.
		resourceShortageDescriptionLabel.localize.key = (prevProduction ? "gui_resourceshortage_description_prevtime" : "gui_resourceshortage_description_time");
		resourceShortageDescriptionLabel.Localize();
		resourceShortageDescriptionLabel.text = string.Format(resourceShortageDescriptionLabel.text, buyPrice, GUIManager.BuildGemLabel(buyPrice));
		resourceShortageDescriptionLabel.transform.localPosition = new Vector3(0f, 22f);

		buyButtonLabel.localize.key = "gui_resourceshortage_button_finish";
		buyButtonLabel.Localize();
		buyButtonLabel.text = string.Format(buyButtonLabel.text, GUIManager.resourcesIcons[ResourceType.Gem], buyPrice);

		ShowPopup(resourceShortageGameObject);

		onCancel = cancelFunc;
		onConfirm = confirmFunc;
	}

	public void ShowResourceAndTimeShortage(int buyPrice = 1, int[] missingResources = null, EventHandler confirmFunc = null, EventHandler cancelFunc = null)
	{
		NGUITools.SetActive(missingResourcesGrid.transform.parent.gameObject, true);

		resourceShortageTitleLabel.localize.key = "gui_resourceshortage_title_res";
		resourceShortageTitleLabel.Localize();

		resourceShortageDescriptionLabel.localize.key = "gui_resourceshortage_description_resandtime";
		resourceShortageDescriptionLabel.Localize();
		resourceShortageDescriptionLabel.text = string.Format(resourceShortageDescriptionLabel.text, buyPrice, GUIManager.BuildGemLabel(buyPrice));
		resourceShortageDescriptionLabel.transform.localPosition = new Vector3(0f, 42f);

		buyButtonLabel.localize.key = "gui_resourceshortage_button_buy";
		buyButtonLabel.Localize();
		buyButtonLabel.text = string.Format(buyButtonLabel.text, GUIManager.resourcesIcons[ResourceType.Gem], buyPrice);

		ShowPopup(resourceShortageGameObject);

		onCancel = cancelFunc;
		onConfirm = confirmFunc;

		GUIManager.BuildResourceList(missingResources, missingResourcesIcons, missingResourcesLabels, missingResourcesGrid);
	}

	public void ShowShopTransition()
	{
		StartCoroutine(ShowShopTransitionRoutine());
	}

	private System.Collections.IEnumerator ShowShopTransitionRoutine()
	{
		// The panel is filled and shown only after a 0.2 s delay, so anything shown through
		// ShowPopup during that wait is replaced when the delay ends.
		yield return new WaitForSeconds(0.2f);

		NGUITools.SetActive(missingResourcesGrid.transform.parent.gameObject, false);

		resourceShortageTitleLabel.localize.key = "gui_banktransition_title";
		resourceShortageTitleLabel.Localize();

		resourceShortageDescriptionLabel.localize.key = "gui_banktransition_description";
		resourceShortageDescriptionLabel.Localize();
		resourceShortageDescriptionLabel.transform.localPosition = new Vector3(0f, 22f);

		buyButtonLabel.localize.key = "gui_banktransition_button";
		buyButtonLabel.Localize();

		ShowPopup(resourceShortageGameObject);

		onCancel = null;
		// Confirming opens the bank menu; cancelling just closes the popup, since onCancel is
		// null.
		onConfirm = GUIManager.instance.ShowBankMenu;
	}

	public void ShowUpdateMenu(EventHandler onConfirm, EventHandler onCancel)
	{
		NGUITools.SetActive(missingResourcesGrid.transform.parent.gameObject, false);

		resourceShortageTitleLabel.localize.key = "gui_update_title";
		resourceShortageTitleLabel.Localize();

		resourceShortageDescriptionLabel.localize.key = "gui_update_description";
		resourceShortageDescriptionLabel.Localize();
		resourceShortageDescriptionLabel.transform.localPosition = new Vector3(0f, 22f);

		buyButtonLabel.localize.key = "gui_update_button";
		buyButtonLabel.Localize();

		ShowPopup(resourceShortageGameObject);

		this.onCancel = onCancel;
		this.onConfirm = onConfirm;
	}

	// Popup Settings

	private void InitializeSettings()
	{
		// A missing Language key selects the first known language; SFX and Music default to 1,
		// meaning on.
		if (!PlayerPrefs.HasKey("Language"))
		{
			Localization.language = Localization.knownLanguages[0];
		}

		if (!PlayerPrefs.HasKey("SFX"))
		{
			PlayerPrefs.SetInt("SFX", 1);
		}

		if (!PlayerPrefs.HasKey("Music"))
		{
			PlayerPrefs.SetInt("Music", 1);
		}

		// Any stored value other than 1 counts as off.
		bool sfx = PlayerPrefs.GetInt("SFX") == 1;
		bool music = PlayerPrefs.GetInt("Music") == 1;

		SoundManager.SetSFX(sfx);
		SoundManager.SetMusic(music);

		SetButtonState(ref sfxButtonLabel, ref sfxButtonSprite, sfx);
		SetButtonState(ref musicButtonLabel, ref musicButtonSprite, music);
	}

	public void ShowSettings()
	{
		ShowPopup(settingsGameObject);

		// The settings panel has no confirm or cancel handlers, so closing it runs nothing.
		onCancel = onConfirm = null;
	}

	public void ToggleSFX()
	{
		// SoundManager returns the new state after toggling; it is saved right away so it is kept
		// across sessions.
		bool sfx = SoundManager.ToggleSFX();

		PlayerPrefs.SetInt("SFX", sfx ? 1 : 0);
		PlayerPrefs.Save();

		SetButtonState(ref sfxButtonLabel, ref sfxButtonSprite, sfx);
	}

	public void ToggleMusic()
	{
		bool music = SoundManager.ToggleMusic();

		PlayerPrefs.SetInt("Music", music ? 1 : 0);
		PlayerPrefs.Save();

		SetButtonState(ref musicButtonLabel, ref musicButtonSprite, music);
	}

	/// <summary>
	/// Sets both the localized on/off text and the on/off sprite from the same flag, so the label
	/// and icon always agree.
	/// </summary>
	private void SetButtonState(ref UILabel buttonLabel, ref UI2DSprite buttonSprite, bool enabled)
	{
		buttonLabel.localize.key = enabled ? "gui_settings_on" : "gui_settings_off";
		buttonLabel.Localize();

		buttonSprite.sprite2D = enabled ? onSprite : offSprite;
	}

	// Town Return Confirm Popup

	public void ShowReturnToTownConfirm(EventHandler onConfirm, EventHandler onCancel)
	{
		// Does nothing while the name input panel is shown, so this confirm cannot replace that
		// request.
		if (inputRequestGameObject.activeInHierarchy)
		{
			return;
		}

		characterConfirmConfirmLabel.localize.key = "gui_townreturnconfirm_confirm";
		characterConfirmConfirmLabel.Localize();
		characterConfirmCancelLabel.localize.key = "gui_townreturnconfirm_cancel";
		characterConfirmCancelLabel.Localize();
		characterConfirmDescriptionLabel.localize.key = "gui_townreturnconfirm_description";
		characterConfirmDescriptionLabel.Localize();

		NGUITools.SetActive(characterConfirmConfirmLabel.cachedTransform.parent.gameObject, true);
		// The confirm and cancel button parents are passed in this order; ShowDefenseConfirm swaps
		// the order when its confirm button is visible.
		GUIManager.SwitchSides(characterConfirmConfirmLabel.cachedTransform.parent, characterConfirmCancelLabel.cachedTransform.parent);

		characterConfirmCharacterSprite.sprite2D = characters[0];
		// The sprite's size is its bounds extents times 175; for example, extents of 1.2 by 2.0
		// give 210 by 350.
		characterConfirmCharacterSprite.width = (int)(characters[0].bounds.extents.x * 175f);
		characterConfirmCharacterSprite.height = (int)(characters[0].bounds.extents.y * 175f);
		Vector3 characterPosition = characterConfirmCharacterSprite.cachedTransform.localPosition;
		characterPosition.x = 60f;
		characterPosition.y = -330f;
		characterConfirmCharacterSprite.cachedTransform.localPosition = characterPosition;

		ShowPopup(characterConfirmGameObject);

		this.onConfirm = onConfirm;
		this.onCancel = onCancel;
	}

	public void ShowDefenseConfirm(EventHandler onConfirm, EventHandler onCancel, bool active)
	{
		characterConfirmConfirmLabel.localize.key = "gui_towndefense_confirm";
		characterConfirmConfirmLabel.Localize();
		characterConfirmCancelLabel.localize.key = "gui_towndefense_cancel";
		characterConfirmCancelLabel.Localize();
		// When inactive, the wait text is shown and the confirm button is hidden, so only cancel
		// is left.
		characterConfirmDescriptionLabel.localize.key = active ? "gui_towndefense_description" : "gui_towndefense_wait";
		characterConfirmDescriptionLabel.Localize();

		NGUITools.SetActive(characterConfirmConfirmLabel.cachedTransform.parent.gameObject, active);
		if (active)
		{
			GUIManager.SwitchSides(characterConfirmCancelLabel.cachedTransform.parent, characterConfirmConfirmLabel.cachedTransform.parent);
		}
		else
		{
			GUIManager.SwitchSides(characterConfirmConfirmLabel.cachedTransform.parent, characterConfirmCancelLabel.cachedTransform.parent);
		}

		characterConfirmCharacterSprite.sprite2D = characters[1];
		characterConfirmCharacterSprite.width = (int)(characters[1].bounds.extents.x * 175f);
		characterConfirmCharacterSprite.height = (int)(characters[1].bounds.extents.y * 175f);
		Vector3 characterPosition = characterConfirmCharacterSprite.cachedTransform.localPosition;
		characterPosition.x = 180f;
		characterPosition.y = -500f;
		characterConfirmCharacterSprite.cachedTransform.localPosition = characterPosition;

		ShowPopup(characterConfirmGameObject);

		this.onConfirm = onConfirm;
		this.onCancel = onCancel;
	}

	// Name input Confirm Popup

	public void ShowNameInputRequest()
	{
		inputRequestLabel.localize.key = "gui_nameinput_default";
		inputRequestLabel.Localize();
		inputRequestConfirmLabel.localize.key = "gui_nameinput_button";
		inputRequestConfirmLabel.Localize();
		inputRequestTitleLabel.localize.key = "gui_nameinput_label";
		inputRequestTitleLabel.Localize();
		inputRequestDescriptionLabel.localize.key = "gui_nameinput_description";
		inputRequestDescriptionLabel.Localize();

		ShowPopup(inputRequestGameObject);

		onInputConfirm = this.NameInputConfirmLogic;
	}

	private bool NameInputConfirmLogic(string value)
	{
		// Submitting the unchanged default text is rejected by comparing it with the same
		// localization key that filled the label.
		if (value.Equals(Localization.Get("gui_nameinput_default")))
		{
			TextGUI.instance.ShowMessage("gui_warning_nameinputerror", TextGUI.Colors.Red);
			// Returning false keeps the input popup open with its handler still set, so the player
			// can try again.
			return false;
		}

		PPlayer.name = value;
		// The name taken, the tutorial goes on over the episode map, to the first island.
		GUIManager.instance.ShowMapMenu();

		return true;
	}

	// City Defense Popup

	public void ShowUnitHireRange(CityMeleeData ud, RangeEventHandler onConfirmFunc, int maxRange = 5, int gemPrice = 1, int currentAmount = 1, RangeEventHandler onAmountChangedFunc = null)
	{
		// Start Data

		onUnitRangeAmountChanged = onAmountChangedFunc;
		onUnitRangeConfirm = onConfirmFunc;

		unitRangeCityMeleeData = ud;

		// Top Sprite

		unitRangeTopSprite.sprite2D = greenTop;

		// Button

		unitRangeButtonSprite.sprite2D = unitRangeButtonSprite.cachedGameObject.GetComponent<UIButton>().normalSprite2D = greenButton;

		// Labels

		unitRangeTitleLabel.localize.key = "gui_popuphiring_title";
		unitRangeTitleLabel.Localize();

		unitRangeDescriptionLabel.localize.key = "gui_popuphiring_description";
		unitRangeDescriptionLabel.Localize();

		unitRangeButtonLabel.localize.key = "gui_popuphiring_button";
		unitRangeButtonLabel.Localize();
		// Builds "<localized text> {re}<price>"; the {re} token is passed through as literal text.
		unitRangeButtonLabel.text = string.Format("{0} {1}{2}", unitRangeButtonLabel.text, "{re}", gemPrice);

		// Range / Amount

		unitRangeMin = 1;
		// The amount is taken as given and not clamped here; the first Plus or Minus clamps it
		// into 1..maxRange.
		unitRangeCurrentAmount = currentAmount;
		unitRangeMax = maxRange;

		// Label Icon

		format = "[00FF00]+{0}";
		// The icon shows the chosen amount with the green "+" format; Plus and Minus redraw it
		// with whatever format the last Show call set.
		unitRangeUnitIcon.SetUnitIcon(0, unitRangeCurrentAmount, ud.activIcon, ud, null, null, false, true, format);

		ShowPopup(unitRangeGameObject);
	}

	public void ShowUnitDismissRange(CityMeleeData ud, RangeEventHandler onConfirmFunc, int maxRange = 5, RangeEventHandler onAmountChangedFunc = null)
	{
		// Start Data

		onUnitRangeAmountChanged = onAmountChangedFunc;
		onUnitRangeConfirm = onConfirmFunc;

		unitRangeCityMeleeData = ud;

		// Top Sprite

		unitRangeTopSprite.sprite2D = redTop;

		// Button

		unitRangeButtonSprite.sprite2D = unitRangeButtonSprite.cachedGameObject.GetComponent<UIButton>().normalSprite2D = redButton;

		// Labels

		unitRangeTitleLabel.localize.key = "gui_popupdismiss_title";
		unitRangeTitleLabel.Localize();

		unitRangeDescriptionLabel.localize.key = "gui_popupdismiss_description";
		unitRangeDescriptionLabel.Localize();

		unitRangeButtonLabel.localize.key = "gui_popupdismiss_button";
		unitRangeButtonLabel.Localize();

		// Range / Amount

		unitRangeMin = unitRangeCurrentAmount = 1;
		unitRangeMax = maxRange;

		// Label Icon

		format = "[FF0000]-{0}";
		unitRangeUnitIcon.SetUnitIcon(0, unitRangeCurrentAmount, ud.activIcon, ud, null, null, false, true, format);

		ShowPopup(unitRangeGameObject);
	}

	public void UnitRangeMinus()
	{
		// Clamped into range, so at the minimum the amount stays put and the change callback still
		// fires; for example, Minus at 1 gives Clamp(0, 1, 5) = 1.
		unitRangeCurrentAmount = Mathf.Clamp(unitRangeCurrentAmount - 1, unitRangeMin, unitRangeMax);

		unitRangeUnitIcon.SetUnitIcon(0, unitRangeCurrentAmount, unitRangeCityMeleeData.activIcon, unitRangeCityMeleeData, null, null, false, true, format);

		if (onUnitRangeAmountChanged != null)
		{
			onUnitRangeAmountChanged(unitRangeCurrentAmount);
		}
	}

	public void UnitRangePlus()
	{
		unitRangeCurrentAmount = Mathf.Clamp(unitRangeCurrentAmount + 1, unitRangeMin, unitRangeMax);

		unitRangeUnitIcon.SetUnitIcon(0, unitRangeCurrentAmount, unitRangeCityMeleeData.activIcon, unitRangeCityMeleeData, null, null, false, true, format);

		if (onUnitRangeAmountChanged != null)
		{
			onUnitRangeAmountChanged(unitRangeCurrentAmount);
		}
	}

	public void UnitRangeConfirm()
	{
		// Ignores the click while the popup is still fading in or out, which also blocks a second
		// click once HidePopup has started.
		if (popupAlphaTweener.value < 1f)
		{
			return;
		}

		if (onUnitRangeConfirm != null)
		{
			onUnitRangeConfirm(unitRangeCurrentAmount);
		}

		HidePopup();
	}

	// General

	private void ShowPopup(GameObject popupGameObject)
	{
		// Only the requested panel stays active, so showing a new popup hides whichever one was
		// open.
		NGUITools.SetActive(resourceShortageGameObject, resourceShortageGameObject == popupGameObject);
		NGUITools.SetActive(settingsGameObject, settingsGameObject == popupGameObject);
		NGUITools.SetActive(characterConfirmGameObject, characterConfirmGameObject == popupGameObject);
		NGUITools.SetActive(inputRequestGameObject, inputRequestGameObject == popupGameObject);
		NGUITools.SetActive(unitRangeGameObject, unitRangeGameObject == popupGameObject);

		NGUITools.SetActive(fadeGameObject, true);

		popupScaleTweener.PlayForward();
		popupAlphaTweener.PlayForward();
		fadeAlphaTweener.PlayForward();
	}

	public void HidePopup()
	{
		// Reversing only animates; the panels are switched off later by PopupScaleTweenerCallback.
		popupScaleTweener.PlayReverse();
		popupAlphaTweener.PlayReverse();
		fadeAlphaTweener.PlayReverse();
	}

	private void HidePopupInstant()
	{
		NGUITools.SetActive(unitRangeGameObject, false);
		NGUITools.SetActive(resourceShortageGameObject, false);
		NGUITools.SetActive(settingsGameObject, false);
		NGUITools.SetActive(characterConfirmGameObject, false);
		NGUITools.SetActive(inputRequestGameObject, false);
		NGUITools.SetActive(fadeGameObject, false);
	}

	// Event Handlers

	public void PopupScaleTweenerCallback(float value)
	{
		// A value at or below zero means the scale tween has fully reversed, so all panels and the
		// fade can be switched off.
		if (value <= 0.0f)
		{
			HidePopupInstant();
		}
	}

	/// <summary>
	/// With no handler set, the popup simply closes; with one, it closes only when the handler
	/// accepts the value.
	/// </summary>
	public void ConfirmInput(string value)
	{
		if (popupAlphaTweener.value < 1f)
		{
			return;
		}

		if (onInputConfirm != null)
		{
			if (onInputConfirm(value))
			{
				HidePopup();
				// Cleared after a success, so a later submit needs a new handler from the next
				// ShowNameInputRequest.
				onInputConfirm = null;
			}
		}
		else
		{
			HidePopup();
		}
	}

	public void Confirm()
	{
		if (popupAlphaTweener.value < 1f)
		{
			return;
		}

		// Both handlers are cleared and the popup hidden before the handler runs, so a popup that
		// the handler opens keeps its own handlers and stays shown.
		EventHandler handler = onConfirm;
		onConfirm = onCancel = null;
		HidePopup();

		if (handler != null)
		{
			handler();
		}
	}

	public void Cancel()
	{
		if (popupAlphaTweener.value < 1f)
		{
			return;
		}

		// As in Confirm: neither handler outlives this popup, and one that the handler opens stays.
		EventHandler handler = onCancel;
		onConfirm = onCancel = null;
		HidePopup();

		if (handler != null)
		{
			handler();
		}
	}
}
