using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class ArmyTests : Scene
{
	static CityBuilding Building(int id)
	{
		return (CityBuilding)PItem.GetAll<PBuilding>().Find(b => b.id == id).unit;
	}

	static void Interact(CityBuilding building)
	{
		CityTests.Tap(building);
		Press("GUIManager.BuildingInteract");
	}

	/// <summary>Builds the building through the shop and lets its build time pass.</summary>
	void Build(int id)
	{
		Production.SetResource(ResourceType.Gold, 500);
		Production.SetResource(ResourceType.Wood, 100);
		Press("GUIManager.ShowShopMenu");
		Press("Category " + ((CityBuildingData)Data.GetByID(id)).category);
		Engine.Run(1f);
		BuildingCard card = Field<GUIItemList>(GUIManager.instance, "buildingCards").list.Cast<BuildingCard>()
			.First(c => c.gameObject.activeSelf && Field<UILabel>(c, "nameLabel").text == id + "_name");
		Press(card, "button");
		Press("FloatingConstructionMenu.Confirm");
		Engine.Run(0.2f);
		PBuilding built = PItem.GetAll<PBuilding>().Last();
		built.upgradeTimestamp = Production.currentTimestamp - 1;
		Engine.Run(1.5f);
		Assert.Equal(1, built.level);
	}

	static UnitIcon Icon(GUIItemList list, int unitID)
	{
		return list.list.Cast<UnitIcon>().First(i => i.gameObject.activeSelf && i.ut.ID == unitID);
	}

	[Fact]
	public void ABarrackTrainsOrderedUnitsRefundsACancelAndDismissesOnlyWhatItHolds()
	{
		StartGame();
		var barrack = (Barrack)Building(43);
		Interact(barrack);
		var window = GUIBarrackWindow.instance;
		int gold = PPlayer.resources[ResourceType.Gold], swordmen = barrack.pData.units[0].amount;
		Press(Icon(window.aUnitIcons, 30), "portraitSprite");
		Press(Icon(window.aUnitIcons, 31), "portraitSprite");
		Assert.Equal(2, barrack.pData.queue.Count);
		Assert.Equal(gold - 10 - 12, PPlayer.resources[ResourceType.Gold]);

		// The crossbowman is cancelled from the queue, its price back.
		Press(Icon(window.tUnitIcons, 31), "cancelButton");
		Assert.Single(barrack.pData.queue);
		Assert.Equal(gold - 10, PPlayer.resources[ResourceType.Gold]);

		// The ironclad needs more episode progress.
		Press(Icon(window.aUnitIcons, 32), "portraitSprite");
		Assert.Single(barrack.pData.queue);

		barrack.pData.finishTimestamp = Production.currentTimestamp - 1;
		Engine.Run(1f);
		Assert.Empty(barrack.pData.queue);
		Assert.Equal(swordmen + 1, barrack.pData.units[0].amount);

		// The training panel counts the queue's time down beside the gems that finishing it now
		// costs, and that is what it costs.
		Press(Icon(window.aUnitIcons, 31), "portraitSprite");
		Func<Match> panel = () => Regex.Match(Look(), "text trainingUnitsPanel  \"(\\d+)s\" \"Finish now \\{re\\}(\\d+)\"");
		Engine.Run(1f);
		int left = int.Parse(panel().Groups[1].Value);
		barrack.pData.finishTimestamp -= 5;
		Engine.Run(1f);
		Assert.InRange(int.Parse(panel().Groups[1].Value), 1, left - 5);
		int gems = PPlayer.resources[ResourceType.Gem], price = int.Parse(panel().Groups[2].Value);
		Press("GUIBarrackWindow.CompleteQueue");
		Press("PopupGUI.Confirm");
		Assert.Empty(barrack.pData.queue);
		Assert.Equal(gems - price, PPlayer.resources[ResourceType.Gem]);

		// Too little gold: the hire popup offers gems; cancelled, it runs no handler of the popup
		// confirmed before, and the unit picked stays picked.
		Production.SetResource(ResourceType.Gold, 0);
		Press(Icon(window.aUnitIcons, 30), "portraitSprite");
		Engine.Run(1f);
		Press("PopupGUI.Cancel");
		Assert.NotNull(Field<CityMeleeData>(window, "pendingUnit"));
		Engine.Run(1f);
		// Hired for gems, the units cost what the popup shows, while the panel's labels tick.
		Press(Icon(window.aUnitIcons, 31), "portraitSprite");
		Engine.Run(1f);
		Press("PopupGUI.UnitRangePlus");
		Press("PopupGUI.UnitRangePlus");
		Engine.Run(1f);
		gems = PPlayer.resources[ResourceType.Gem];
		price = int.Parse(Regex.Match(Look(), "UnitRangeConfirm .*\\{re\\}(\\d+)\"").Groups[1].Value);
		Press("PopupGUI.UnitRangeConfirm");
		Assert.Equal(gems - price, PPlayer.resources[ResourceType.Gem]);
		Engine.Run(1f);

		Press(Icon(window.aUnitIcons, 30), "dismissButton");
		Engine.Run(1f);
		Press("PopupGUI.UnitRangePlus");
		Press("PopupGUI.UnitRangeConfirm");
		Assert.Equal(swordmen - 1, barrack.pData.units[0].amount);
	}

	[Fact]
	public void TheLabResearchesAUnitGradeUpToItsOwnLevelAndTheArmyLandsAtIt()
	{
		StartGame();
		Build(52);
		PLab lab = Production.labs;
		Interact(lab.unit as CityBuilding);
		Assert.True(GUIManager.inLab);
		var icon = Icon(Field<GUIItemList>(GUILabWindow.instance, "unitIcons"), 30);
		Press(icon, "portraitSprite");
		Engine.Run(1f);
		Production.SetResource(ResourceType.Wood, 100);
		int gold = PPlayer.resources[ResourceType.Gold];
		Press("GUIInfoWindow.Upgrade");
		Engine.Run(0.2f);
		Assert.Equal(30, (int)lab.queuedUpgrade.Key);
		Assert.Equal(gold - 200, PPlayer.resources[ResourceType.Gold]);
		lab.finishTimestamp = Production.currentTimestamp - 1;
		Engine.Run(1f);
		Assert.Equal(2, PPlayer.getLevel(30));

		// Grade 3 needs a lab of level 2: the info window offers no upgrade.
		Assert.False(Host.Press("GUIInfoWindow.Upgrade"));
		Assert.Equal(ID.None, lab.queuedUpgrade.Key);

		// The barrack's swordmen land at the grade researched.
		Press("ScrollMenu.CloseButton");
		ExploreTests.Tap(ExploreTests.Sail(3).map.battles[0].transform.position + Vector3.up);
		Engine.Run(4f);
		BattleTests.Deploy();
		Engine.Run(3f);
		var army = Static.instance.uManager.units.OfType<Attacker>().Where(a => a.pData is PUnitStack).ToList();
		Assert.NotEmpty(army);
		Assert.All(army, a => Assert.Equal(2, a.level));
	}

	static KnownSpellIcon Known(int spellID)
	{
		return Field<GUIItemList>(GUIManager.instance, "kSpellIcons").list.Cast<KnownSpellIcon>().First(i => Field<int>(i, "spellId") == spellID);
	}

	[Fact]
	public void TheMageTowerTeachesSpellsAndFillsAsManySlotsAsItsLevelGives()
	{
		StartGame();
		Production.SetResource(ResourceType.Stone, 100);
		CityTests.Upgrade(Production.castle.unit as CityBuilding);
		CityTests.Finish(Production.castle);
		Build(34);
		PMageTower tower = Production.mageTower;
		Interact(tower.unit as CityBuilding);
		Assert.True(GUIManager.inMageTower);
		Assert.Equal(1, Player.spellSlots);

		Press(Known(20), "button");
		Assert.Equal(20, tower.availableSpells[0]);
		// One slot at tower level 1: the second spell has no room.
		Press(Known(21), "button");
		Assert.DoesNotContain(21, tower.availableSpells);
		Press(Field<GUIItemList>(GUIManager.instance, "aSpellIcons").list[0]);
		Assert.Equal(0, tower.availableSpells[0]);

		// The spell's next grade needs a tower of level 2.
		Production.SetResource(ResourceType.Gold, 500);
		Production.SetResource(ResourceType.Wood, 100);
		CityTests.Upgrade(tower.unit as CityBuilding);
		CityTests.Finish(tower);
		Interact(tower.unit as CityBuilding);
		Press(Known(21), "infoButton");
		Engine.Run(1f);
		Press("GUIInfoWindow.Upgrade");
		Engine.Run(0.2f);
		Assert.Equal(21, (int)tower.queuedUpgrade.Key);
		tower.finishTimestamp = Production.currentTimestamp - 1;
		Engine.Run(1f);
		Assert.Equal(2, PPlayer.getLevel(21));

		// A tower of level 2 has two slots; with both filled, the tower tells of a spell that can be
		// graded.
		Interact(tower.unit as CityBuilding);
		Press(Known(20), "button");
		Press(Known(22), "button");
		Assert.Equal(2, Player.availableSpellsCount);
	}

	[Fact]
	public void TheHeroGrowsByExperienceRespawnsInTimeAndWearsArtInItsOpenSlots()
	{
		StartGame();
		PHeroCamp camp = PItem.GetAll<PHeroCamp>()[0];
		camp.hero.curExp = 25;
		DataLoader.SaveProfile();
		Restart();
		camp = PItem.GetAll<PHeroCamp>()[0];
		Assert.Equal(2, camp.hero.level);

		Production.instance.HeroRespawn(camp.hero);
		Assert.True(Production.GetHeroRespawnTime(camp) > 0);
		camp.hero.respawnTimestamp = Production.currentTimestamp - 1;
		Engine.Run(1.5f);
		Assert.Equal(0, camp.hero.respawnTimestamp);

		Interact(camp.unit as CityBuilding);
		var inventory = Field<GUIItemList>(GUIHeroWindow.instance, "inventorySlotList").list;
		var slots = Field<System.Collections.Generic.List<EquipmentSlot>>(GUIHeroWindow.instance, "slots");
		PArt boots = PPlayer.bag.art[0];
		inventory[0].gameObject.SendMessage("OnDragStart");
		slots[1].gameObject.SendMessage("OnDrop");
		Assert.Same(boots, camp.hero.bag.art[1]);
		Assert.Null(PPlayer.bag.art[0]);
		// Level 2 opens three slots: the fourth takes nothing.
		slots[1].gameObject.SendMessage("OnDragStart");
		slots[3].gameObject.SendMessage("OnDrop");
		Assert.Same(boots, camp.hero.bag.art[1]);
		// A drag that ends off the slots leaves nothing to drop: a drop from an empty place moves
		// nothing.
		slots[1].gameObject.SendMessage("OnDragStart");
		slots[1].gameObject.SendMessage("OnDragEnd");
		inventory[2].gameObject.SendMessage("OnDrop");
		Assert.Same(boots, camp.hero.bag.art[1]);
		Assert.Null(PPlayer.bag.art[2]);
	}

	[Fact]
	public void TheArtShopShowsEveryPlaceOfThePlayersBagAndMovesArtBetweenThem()
	{
		StartGame();
		Input.PressKey(KeyCode.Z);
		Engine.Run(1f);
		var places = Field<GUIItemList>(GUIArtshopWindow.instance, "inventorySlotList");
		Assert.Equal(Bag.artLimit, places.activeCount);
		PArt boots = PPlayer.bag.art[0];
		Host.Drag("InventorySlot 0", "InventorySlot 4");
		Assert.Same(boots, PPlayer.bag.art[4]);
		Assert.Null(PPlayer.bag.art[0]);

		// A drag let go off the places moves nothing, nor does a later drag from an empty place.
		Host.Drag("InventorySlot 4", "ScrollMenu.CloseButton");
		Host.Drag("InventorySlot 0", "InventorySlot 7");
		Assert.Same(boots, PPlayer.bag.art[4]);
		Assert.Null(PPlayer.bag.art[7]);
	}
}
