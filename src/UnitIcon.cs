using UnityEngine;

/// <summary>
/// Unit card in the barrack, lab, popup and battle result lists: the unit's portrait with an
/// amount. The portrait's button, the info button and the dismiss button hand the unit to their
/// handlers.
/// </summary>
public class UnitIcon : GUIItem
{
	public delegate void EventHandler (CityMeleeData unit);

	[SerializeField] public UI2DSprite	backgroundSprite;
	[SerializeField] public UI2DSprite	portraitSprite;		// Carries the card's main button.
	[SerializeField] protected UILabel	amountLabel;
	[SerializeField] protected UIButton	infoButton;
	[SerializeField] protected UIButton	dismissButton;
	[SerializeField] protected Color	inactiveColor;

	[HideInInspector] public CityMeleeData ut;

	private UIButton button;
	private bool available;
	private EventHandler onClick;
	private EventHandler onInfo;
	private EventHandler onDismiss;

	protected virtual void Awake ()
	{
		button = portraitSprite.GetComponent<UIButton> ();
		button.onClick.Add (new EventDelegate (this, "ClickButton"));
		infoButton.onClick.Add (new EventDelegate (this, "InfoButton"));
		dismissButton.onClick.Add (new EventDelegate (this, "DismissButton"));
	}

	/// <summary>
	/// Sets the card. The amount is written through the format, "{0}" when none is given; an amount
	/// of 0 is hidden unless showZero is set. A card that is not interactive ignores its main
	/// button, and one that is not available is greyed and only offers its info.
	/// </summary>
	public void SetUnitIcon (int index, int amount, Sprite icon, CityMeleeData data, EventHandler onClick, EventHandler onInfo,
		bool interactive, bool available, string format = null, bool showZero = false, EventHandler onDismiss = null)
	{
		this.index = index;
		ut = data;
		this.available = available;
		// Null handlers clear the ones of the card's earlier use.
		this.onClick = onClick;
		this.onInfo = onInfo;
		this.onDismiss = onDismiss;

		portraitSprite.sprite2D = icon;

		amountLabel.text = string.Format (format ?? "{0}", amount);
		amountLabel.enabled = amount > 0 || showZero;

		button.enabled = interactive;
		NGUITools.SetActive (infoButton.gameObject, onInfo != null);
		NGUITools.SetActive (dismissButton.gameObject, onDismiss != null);

		GUIManager.ToggleSpriteState (portraitSprite, available, inactiveColor);
		GUIManager.ToggleSpriteState (backgroundSprite, available, inactiveColor);
	}

	/// <summary>
	/// Plays the card's pump animation, as when its amount has changed.
	/// </summary>
	public void Pump ()
	{
		animation.Play ();
	}

	private void ClickButton ()
	{
		if (onClick != null && available)
			onClick (ut);
	}

	private void InfoButton ()
	{
		if (onInfo != null)
			onInfo (ut);
	}

	private void DismissButton ()
	{
		if (onDismiss != null)
			onDismiss (ut);
	}
}
