using System;
using UnityEngine;
using Prime31;

/// <summary>
/// The gem bank's store: the offers that the bank's five cards show, bought through the billing
/// plug-in. A paid purchase adds its gems, bonus included, to the player.
/// </summary>
public class IABController : MonoBehaviour
{
	/// <summary>
	/// One offer of the bank.
	/// </summary>
	[Serializable]
	public class Purchase
	{
		/// <summary>The store's product id.</summary>
		public string sku;
		/// <summary>The price as the card shows it.</summary>
		public string price;
		/// <summary>Gems the offer gives before its bonus.</summary>
		public int rubyCount;
		/// <summary>Bonus on top of rubyCount, in percent; 0 for none.</summary>
		public int bonusPercent;
		/// <summary>The sticker on the card; null for none.</summary>
		public Sprite sticker;

		/// <summary>
		/// The bonus gems; e.g. 500 gems with a 20% bonus give 100 more.
		/// </summary>
		public int getBonus()
		{
			return rubyCount * bonusPercent / 100;
		}

		public void purchase()
		{
			GoogleIAB.purchaseProduct(sku);
		}
	}

	public static IABController instance;

	/// <summary>The five offers, in the order of the bank's cards.</summary>
	public Purchase[] purchases = new Purchase[5];

	void Awake()
	{
		instance = this;
	}

	void OnEnable()
	{
		GoogleIABManager.purchaseSucceededEvent += PurchaseSucceeded;
		GoogleIABManager.purchaseFailedEvent += PurchaseFailed;
	}

	void OnDisable()
	{
		GoogleIABManager.purchaseSucceededEvent -= PurchaseSucceeded;
		GoogleIABManager.purchaseFailedEvent -= PurchaseFailed;
	}

	void OnDestroy()
	{
		instance = null;
	}

	private void PurchaseSucceeded(GooglePurchase paid)
	{
		Purchase offer = Array.Find(purchases, x => x.sku == paid.productId);
		Production.AddToPlayer(ResourceType.Gem, offer.rubyCount + offer.getBonus());
	}

	private void PurchaseFailed(string error)
	{
		Debug.Log("Purchase failed: " + error);
		TextGUI.instance.ShowMessage("gui_warning_purchasefailed", TextGUI.Colors.Red);
	}
}
