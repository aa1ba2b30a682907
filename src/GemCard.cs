using UnityEngine;

/// <summary>
/// Offer card of the gem bank: the gems, the bonus, the price and a sticker. Its button hands the
/// card's index to the buy handler.
/// </summary>
public class GemCard : GUIItem
{
	public delegate void EventHandler (int index);

	[SerializeField] private UILabel	priceLabel;
	[SerializeField] private UILabel	amountLabel;
	[SerializeField] private UILabel	bonusLabel;
	[SerializeField] private UI2DSprite	stickerSprite;
	[SerializeField] private UIButton	buyButton;

	private EventHandler onBuy;

	private void Awake ()
	{
		buyButton.onClick.Add (new EventDelegate (this, "BuyButton"));
	}

	/// <summary>
	/// Sets the card: the price as the store gives it, the gems and the bonus gems on top of them.
	/// A bonus of 0 and a null sticker are not shown. The depth puts the card over
	/// those with a lower one, so a sticker can overlap the neighbouring card.
	/// </summary>
	public void Set (int index, EventHandler buy, string price, int bonus, int rubyCount, Sprite sticker, int depth)
	{
		this.index = index;
		onBuy = buy;

		priceLabel.text = price;
		amountLabel.text = string.Format ("{0} {1}", rubyCount, GUIManager.BuildGemLabel (rubyCount));

		NGUITools.SetActive (bonusLabel.gameObject, bonus > 0);
		bonusLabel.localize.key = "gui_bank_bonus";
		bonusLabel.Localize ();
		bonusLabel.text = string.Format (bonusLabel.text, bonus);

		stickerSprite.sprite2D = sticker;
		NGUITools.SetActive (stickerSprite.gameObject, sticker != null);

		// In front means a lower z on the GUI plane.
		Vector3 position = transform.localPosition;
		position.z = -depth;
		transform.localPosition = position;
	}

	private void BuyButton ()
	{
		if (onBuy != null)
			onBuy (index);
	}
}
