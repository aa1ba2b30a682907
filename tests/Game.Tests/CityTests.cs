using System.Linq;
using UnityEngine;
using Xunit;

public class CityTests : Scene
{
	static CityBuilding Building(int id)
	{
		return (CityBuilding)PItem.GetAll<PBuilding>().Find(b => b.id == id).unit;
	}

	static void Tap(CityBuilding building)
	{
		Host.Tap(Camera.main.WorldToScreenPoint(building.centerPosition));
	}

	/// <summary>Presses the shop card of that building in its category's tab.</summary>
	void Buy(int id)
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

	/// <summary>Taps the building, opens its info and presses Upgrade once the window is shown.</summary>
	static void Upgrade(CityBuilding building)
	{
		Tap(building);
		Host.Press("GUIManager.BuildingInfo");
		Engine.Run(1f);
		Host.Press("GUIInfoWindow.Upgrade");
		Engine.Run(0.2f);
	}

	[Fact]
	public void ABoughtBuildingIsPaidBuiltAndStandsAtLevelOneAndWallsAreOfferedAgain()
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

		Buy((int)ID.CityWall);
		Host.Press("GUIManager.ConfirmConstruction");
		Engine.Run(0.2f);
		Assert.Equal((int)ID.CityWall, PItem.GetAll<PBuilding>().Last().id);
		Assert.Equal((int)ID.CityWall, GUIManager.instance.currentBuilding.data.ID);
		Assert.NotSame(PItem.GetAll<PBuilding>().Last().unit, GUIManager.instance.currentBuilding);

		// Too little stone for the lab: the popup asks for gems, and declining builds nothing.
		Host.Press("GUIManager.CancelConstruction");
		Production.SetResource(ResourceType.Gold, 0);
		Buy(52);
		Host.Press("GUIManager.ConfirmConstruction");
		Engine.Run(0.2f);
		Host.Press("PopupGUI.Cancel");
		Engine.Run(0.2f);
		Assert.Equal(buildings + 2, PItem.GetAll<PBuilding>().Count);
	}

	[Fact]
	public void UpgradesRaiseLevelsStoreCapacityAndStopAtTheCastlesCap()
	{
		StartGame();
		var store = (PStore)Building(119).pData;
		int limit = Production.resourceLimits[ResourceType.Gold];
		Upgrade(store.unit as CityBuilding);
		Assert.True(Production.BuildingIsCurrentlyUpgrading(store));
		Finish(store);
		Assert.Equal(2, store.level);
		Assert.Equal(limit + 500, Production.resourceLimits[ResourceType.Gold]);

		PBuilding castle = Production.castle;
		Assert.True(Production.BuildingUpgradeIsAvailable(castle));
		Production.SetResource(ResourceType.Gold, 600);
		Production.SetResource(ResourceType.Stone, 200);
		Upgrade(castle.unit as CityBuilding);
		Finish(castle);
		Assert.Equal(2, castle.level);
		// Episode 0 caps the castle at level 2.
		Assert.False(Production.BuildingUpgradeIsAvailable(castle));
	}

	[Fact]
	public void CancellingAnUpgradeKeepsTheLevelAndCancellingAConstructionRemovesIt()
	{
		StartGame();
		var barrack = Building(43);
		Upgrade(barrack);
		Assert.True(Production.BuildingIsCurrentlyUpgrading(barrack.pData));
		Host.Press("GUIManager.BuildingCancel");
		Assert.False(Production.BuildingIsCurrentlyUpgrading(barrack.pData));
		Assert.Equal(1, barrack.pData.level);

		// The cancelled upgrade is not refunded.
		Assert.Equal(0, PPlayer.resources[ResourceType.Wood]);
		Production.SetResource(ResourceType.Wood, 100);
		int buildings = PItem.GetAll<PBuilding>().Count;
		Buy(115);
		Host.Press("GUIManager.ConfirmConstruction");
		Engine.Run(0.2f);
		Assert.Equal(buildings + 1, PItem.GetAll<PBuilding>().Count);
		Host.Press("GUIManager.BuildingCancel");
		Engine.Step();
		Assert.Equal(buildings, PItem.GetAll<PBuilding>().Count);
		Assert.DoesNotContain(CityBuilding.buildingList, b => b.data.ID == 115);
	}

	[Fact]
	public void TimersThatRanOutWhileTheGameWasClosedAreAppliedAtTheNextStart()
	{
		StartGame();
		var mine = (PMine)Building(114).pData;
		Upgrade(mine.unit as CityBuilding);
		DataLoader.SaveProfile();
		mine.upgradeTimestamp = 0;
		var saved = PItem.GetAll<PMine>()[0];
		Restart();
		var again = PItem.GetAll<PMine>()[0];
		Assert.True(Production.BuildingIsCurrentlyUpgrading(again));
		again.upgradeTimestamp = Production.currentTimestamp - 10;
		DataLoader.SaveProfile();
		Restart();
		Assert.Equal(2, PItem.GetAll<PMine>()[0].level);
	}
}
