// Stand-in for Prime31's billing plug-in (Google In-App Billing): the calls and events that the game's
// IABController uses. No store is here, so every purchase is answered as not paid unless a test says so.
using System;

namespace Prime31
{
	/// <summary>A purchase that the store has completed.</summary>
	public class GooglePurchase
	{
		public string productId;
	}

	/// <summary>The store's answers, raised as events.</summary>
	public static class GoogleIABManager
	{
		public static event Action<GooglePurchase> purchaseSucceededEvent;
		public static event Action<string> purchaseFailedEvent;

		internal static void PurchaseSucceeded(GooglePurchase purchase)
		{
			if(purchaseSucceededEvent != null)
				purchaseSucceededEvent(purchase);
		}

		internal static void PurchaseFailed(string error)
		{
			if(purchaseFailedEvent != null)
				purchaseFailedEvent(error);
		}
	}

	/// <summary>The calls to the store.</summary>
	public static class GoogleIAB
	{
		/// <summary>False: the store answers every purchase as not paid. Only a test sets it.</summary>
		public static bool answerPaid;

		public static void purchaseProduct(string sku)
		{
			if(!answerPaid)
				GoogleIABManager.PurchaseFailed("Purchase not paid");
			else
				GoogleIABManager.PurchaseSucceeded(new GooglePurchase { productId = sku });
		}
	}
}
