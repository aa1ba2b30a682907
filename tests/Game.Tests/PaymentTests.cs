/*
 * Checks gem pricing and payment. GamePricing turns a resource amount or a remaining time into a
 * gem price. Production.instance.Pay takes a price from the player's stock when the stock covers
 * it. When it doesn't, Pay asks through a popup to cover the shortage in gems, and opens the bank
 * if the gems fall short. A final test checks which building script UnitManager.spawn attaches for
 * each city ID.
 */
using UnityEngine;
using Xunit;

public class PaymentTests : Scene
{
	[Fact]
	public void GemPricesFollowTheResourceAndTheTime()
	{
		// A zero amount costs nothing, and ResourceType.All is priced at zero even for 100. Gems
		// map one to one, so 7 gems cost 7.
		Assert.Equal(0f, GamePricing.resPrice(ResourceType.Gold, 0));
		Assert.Equal(0f, GamePricing.resPrice(ResourceType.All, 100));
		Assert.Equal(7f, GamePricing.resPrice(ResourceType.Gem, 7));
		Assert.Equal(24f, GamePricing.resPrice(ResourceType.Token, 2));
		// Prices are compared to one decimal place. Iron costs twice as much as gold for the same
		// amount: 1000 gold is 20.9 and 1000 iron is 41.8.
		Assert.Equal(20.9f, GamePricing.resPrice(ResourceType.Gold, 1000), 1);
		Assert.Equal(41.8f, GamePricing.resPrice(ResourceType.Iron, 1000), 1);
		// A remaining time of 750 costs about 17.8 gems, and no time left costs nothing.
		Assert.Equal(17.8f, GamePricing.speedUpPrice(750f), 1);
		Assert.Equal(0f, GamePricing.speedUpPrice(0f));
	}

	[Fact]
	public void APriceIsTakenFromTheStockOrItsShortageIsPaidInGems()
	{
		StartGame();
		int wood = PPlayer.resources[ResourceType.Wood], gold = PPlayer.resources[ResourceType.Gold];
		int paid = 0;
		var price = new EnumDictionary();
		price[ResourceType.Wood] = 60;
		price[ResourceType.Gold] = 50;
		// The stock covers both amounts, so the callback runs at once, without a popup, and each
		// resource drops by exactly its price.
		Production.instance.Pay(price, () => paid++);
		Assert.Equal(1, paid);
		Assert.Equal(wood - 60, PPlayer.resources[ResourceType.Wood]);
		Assert.Equal(gold - 50, PPlayer.resources[ResourceType.Gold]);

		// 10 stone short: the popup asks for GamePricing's gems, and the gems pay for it.
		price = new EnumDictionary();
		price[ResourceType.Stone] = PPlayer.resources[ResourceType.Stone] + 10;
		int gems = PPlayer.resources[ResourceType.Gem];
		// The stock is 10 stone short, so Pay holds the callback until the popup is confirmed, and
		// paid stays at 1 until then.
		Production.instance.Pay(price, () => paid++);
		Assert.Equal(1, paid);
		Press("PopupGUI.Confirm");
		Assert.Equal(2, paid);
		// On confirmation the whole stone stock is used. The gems pay only for the 10 missing
		// stone, rounded up to whole gems.
		Assert.Equal(0, PPlayer.resources[ResourceType.Stone]);
		Assert.Equal(gems - Mathf.CeilToInt(GamePricing.resPrice(ResourceType.Stone, 10)), PPlayer.resources[ResourceType.Gem]);

		// Too few gems for the shortage: the warning shows, the bank opens and nothing is paid.
		price = new EnumDictionary();
		price[ResourceType.Iron] = 100000;
		// The confirm press would buy the shortage, but the gems can't cover it. Pay then sends
		// the player to the bank menu and never runs the callback.
		Production.instance.Pay(price, () => paid++);
		Press("PopupGUI.Confirm");
		Assert.Equal(2, paid);
		Assert.True(GUIManager.inBankMenu);
	}

	[Fact]
	public void CityDataIDsGetTheirBuildingScripts()
	{
		StartGame();
		UnitManager units = Static.instance.uManager;
		Assert.IsType<Portal>(units.spawn((int)ID.BuildingPortal));
		Assert.IsType<HeroCamp>(units.spawn((int)ID.BuildingHeroCamp));
		Assert.IsType<Lab>(units.spawn((int)ID.BuildingLab));
		Assert.IsType<CityWall>(units.spawn((int)ID.CityWall));
		Assert.IsType<CityMover>(units.spawn((int)ID.PeasantBuilder));
		// A bare number passed to spawn is mapped to a script the same way as a named ID.
		Assert.IsType<Barrack>(units.spawn(43));
	}
}
