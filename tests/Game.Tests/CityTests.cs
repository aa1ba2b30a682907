using System.Linq;
using UnityEngine;
using Xunit;

public class CityTests : Scene
{
	/// <summary>Presses the shop card of that building in its category's tab.</summary>
	static void Buy(int id)
	{
		Host.Press("GUIManager.ShowShopMenu");
		Host.Press("Category " + ((CityBuildingData)Data.GetByID(id)).category);
		Engine.Run(1f);
		var cards = Field<GUIItemList>(GUIManager.instance, "buildingCards");
		BuildingCard card = cards.list.Cast<BuildingCard>().First(c => c.gameObject.activeSelf && Field<UILabel>(c, "nameLabel").text == id + "_name");
		Field<UIButton>(card, "button").gameObject.SendMessage("OnClick");
	}

	/// <summary>Lets the building's timer run out, as time passing would.</summary>
	static void Finish(PBuilding building)
	{
		building.upgradeTimestamp = Production.currentTimestamp - 1;
		Engine.Run(1.5f);
	}

	[Fact]
	public void ABoughtBuildingIsPaidBuiltAndStandsAtLevelOne()
	{
		StartGame();
		int buildings = PItem.GetAll<PBuilding>().Count, gold = PPlayer.resources[ResourceType.Gold];
		Buy(115);
		Host.Press("GUIManager.ConfirmConstruction");
		Engine.Run(0.2f);
		var mill = PItem.GetAll<PBuilding>().Last();
		Assert.Equal(buildings + 1, PItem.GetAll<PBuilding>().Count);
		Assert.Equal(115, mill.id);
		Assert.Equal(0, mill.level);
		Assert.Equal(gold - 50, PPlayer.resources[ResourceType.Gold]);
		Assert.NotNull(mill.unit.GetComponentInChildren<Scaffold>());
		Finish(mill);
		Assert.Equal(1, mill.level);
		Assert.Null(mill.unit.GetComponentInChildren<Scaffold>());
	}
}
