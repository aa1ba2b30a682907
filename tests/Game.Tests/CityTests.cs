/*
 * Drives the city screen as a player would, through taps, drags, button presses and frame runs,
 * then checks buildings, resources, timers and saved profiles. Small helpers chain the common
 * steps: buying from the shop, tapping a building on screen, upgrading through its window and
 * expiring its timer. Most actions are followed by Engine.Run, so camera moves, window animations
 * and timer checks have taken place before anything is asserted. Restart after
 * DataLoader.SaveProfile checks what the saved profile keeps.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class CityTests : Scene
{
	internal static CityBuilding Building(int id)
	{
		// Takes the first saved building with this id. If none has it, Find gives null and reading
		// unit throws, so the test fails at that point.
		return (CityBuilding)PItem.GetAll<PBuilding>().Find(b => b.id == id).unit;
	}

	/// <summary>Taps the building once the camera has come to rest.</summary>
	internal static void Tap(CityBuilding building)
	{
		Engine.Run(1f);
		// The screen point comes from the camera's current position, so it must be read after the
		// one-second wait, not before it.
		Host.Tap(Camera.main.WorldToScreenPoint(building.centerPosition));
	}

	/// <summary>Presses the shop card of that building in its category's tab.</summary>
	internal static void Buy(int id)
	{
		Press("GUIManager.ShowShopMenu");
		// The tab is pressed by a name built from the category in the building's data.
		Press("Category " + ((CityBuildingData)Data.GetByID(id)).category);
		Engine.Run(1f);
		var cards = Field<GUIItemList>(GUIManager.instance, "buildingCards");
		// Only an active card whose name label holds the key "<id>_name" counts, for example
		// "115_name". First throws if the open category shows no such card.
		BuildingCard card = cards.list.Cast<BuildingCard>().First(c => c.gameObject.activeSelf && Field<UILabel>(c, "nameLabel").text == id + "_name");
		Press(card, "button");
	}

	/// <summary>Lets the building's timer run out, as time passing would.</summary>
	internal static void Finish(PBuilding building)
	{
		// A timestamp one second before now makes the timer count as elapsed. The 1.5 s run then
		// lets the game's own check apply it.
		building.upgradeTimestamp = Production.currentTimestamp - 1;
		Engine.Run(1.5f);
	}

	/// <summary>Taps the building, opens its info (the castle's is its interact) and presses Upgrade
	/// once the window is shown.</summary>
	internal static void Upgrade(CityBuilding building)
	{
		Tap(building);
		// ID 51 is the castle, whose window opens through interact rather than info.
		Press(building.data.ID == 51 ? "GUIManager.BuildingInteract" : "GUIManager.BuildingInfo");
		Engine.Run(1f);
		Press("GUIInfoWindow.Upgrade");
		Engine.Run(0.2f);
	}

	[Fact]
	public void ABoughtBuildingIsPaidBuiltAndStandsAtLevelOneAndWallsAreOfferedAgain()
	{
		StartGame();
		int buildings = PItem.GetAll<PBuilding>().Count, gold = PPlayer.resources[ResourceType.Gold];
		Buy(115);
		Press("FloatingConstructionMenu.Confirm");
		Engine.Run(0.2f);
		// The newest building is the last in the list.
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
		Press("FloatingConstructionMenu.Confirm");
		Engine.Run(0.2f);
		Assert.Equal((int)ID.CityWall, PItem.GetAll<PBuilding>().Last().id);
		// After a wall is placed, the construction menu stays on a fresh wall, a different object
		// from the one just built.
		Assert.Equal((int)ID.CityWall, GUIManager.instance.currentBuilding.data.ID);
		Assert.NotSame(PItem.GetAll<PBuilding>().Last().unit, GUIManager.instance.currentBuilding);

		// Too little stone for the lab: the popup asks for gems, and declining builds nothing.
		Press("FloatingConstructionMenu.Cancel");
		Production.SetResource(ResourceType.Gold, 0);
		Buy(52);
		Press("FloatingConstructionMenu.Confirm");
		Engine.Run(0.2f);
		Press("PopupGUI.Cancel");
		Engine.Run(0.2f);
		// Two more than at the start (the mill and the wall), and nothing for building 52.
		Assert.Equal(buildings + 2, PItem.GetAll<PBuilding>().Count);
	}

	[Fact]
	public void ABarrackStillBeingBuiltHoldsNoOneAtTheNextStart()
	{
		StartGame();
		// A second barrack needs a castle of level 3, which needs the second episode done.
		PPlayer.episodeProgress[0] = 3;
		// Castle levels 2 and 3 each cost resources, so every resource is filled to its limit
		// before each upgrade.
		for(int level = 2; level <= 3; level++)
		{
			foreach(ResourceType r in new[] { ResourceType.Wood, ResourceType.Stone, ResourceType.Iron, ResourceType.Gold })
				Production.SetResource(r, Production.resourceLimits[r]);
			Upgrade(Production.castle.unit as CityBuilding);
			Finish(Production.castle);
			Assert.Equal(level, Production.castle.level);
		}
		Buy(43);
		Press("FloatingConstructionMenu.Confirm");
		Engine.Run(0.2f);
		// The new barrack is the second PBarrack and is still under construction at level 0.
		Assert.Equal(0, PItem.GetAll<PBarrack>()[1].level);
		DataLoader.SaveProfile();
		Restart();
		Assert.Equal(0, PItem.GetAll<PBarrack>()[1].level);
		// After the restart it is still at level 0 and offers no capacity.
		Assert.Equal(0, Production.GetBarrackCapacity(PItem.GetAll<PBarrack>()[1]));
	}

	[Fact]
	public void AShopCardTurnsToItsBackAndAgainAndOpensOnItsFront()
	{
		StartGame();
		Press("GUIManager.ShowShopMenu");
		Press("Category Army");
		Engine.Run(1f);
		Press("BuildingCard 2 infoButton");
		Engine.Run(0.5f);
		// Its back: the description and building time, no price and no info button.
		string back = Look();
		Assert.Contains("BuildingCard 2 button  [shownSprite] [backSprite] \"52_name\" \"52_description\" \"1m\"\n", back);
		Assert.DoesNotContain("BuildingCard 2 infoButton", back);
		Press("BuildingCard 2 button");
		Engine.Run(0.5f);
		Assert.Contains("BuildingCard 2 infoButton", Look());

		// A card left on its back shows its front when the shop or its category opens again.
		Press("BuildingCard 2 infoButton");
		Engine.Run(0.5f);
		Press("ScrollMenu.CloseButton");
		Press("GUIManager.ShowShopMenu");
		Engine.Run(1f);
		Assert.DoesNotContain("backSprite", Look());
		Press("BuildingCard 2 infoButton");
		Engine.Run(0.5f);
		// Switching to another category and back also turns the card to its front.
		Press("Category Economy");
		Press("Category Army");
		Engine.Run(1f);
		Assert.DoesNotContain("backSprite", Look());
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
		// One upgrade of store 119 raises the gold limit by 500.
		Assert.Equal(limit + 500, Production.resourceLimits[ResourceType.Gold]);

		PBuilding castle = Production.castle;
		Assert.True(Production.BuildingUpgradeIsAvailable(castle));
		// 600 gold and 200 stone are enough for the castle's next level in this profile.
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
		Tap(barrack);
		Press("GUIManager.BuildingCancel");
		Assert.False(Production.BuildingIsCurrentlyUpgrading(barrack.pData));
		Assert.Equal(1, barrack.pData.level);

		// The cancelled upgrade is not refunded.
		Assert.Equal(0, PPlayer.resources[ResourceType.Wood]);
		Production.SetResource(ResourceType.Wood, 100);
		int buildings = PItem.GetAll<PBuilding>().Count;
		Buy(115);
		Press("FloatingConstructionMenu.Confirm");
		Engine.Run(0.2f);
		Assert.Equal(buildings + 1, PItem.GetAll<PBuilding>().Count);
		Tap((CityBuilding)PItem.GetAll<PBuilding>().Last().unit);
		Press("GUIManager.BuildingCancel");
		// One frame passes before counting, so the removal of the cancelled building has been
		// applied.
		Engine.Step();
		Assert.Equal(buildings, PItem.GetAll<PBuilding>().Count);
		// The mill is gone from the building list as well as from the saved items.
		Assert.DoesNotContain(CityBuilding.buildingList, b => b.data.ID == 115);
	}

	[Fact]
	public void TimersThatRanOutWhileTheGameWasClosedAreAppliedAtTheNextStart()
	{
		StartGame();
		var mine = (PMine)Building(114).pData;
		Upgrade(mine.unit as CityBuilding);
		DataLoader.SaveProfile();
		// This change comes after saving, so the restart below loads the timer as saved, and the
		// mine is still upgrading.
		mine.upgradeTimestamp = 0;
		var saved = PItem.GetAll<PMine>()[0];
		Restart();
		var again = PItem.GetAll<PMine>()[0];
		Assert.True(Production.BuildingIsCurrentlyUpgrading(again));
		// Ten seconds in the past, and saved this time, so the next start finds the timer run out
		// and raises the mine to level 2.
		again.upgradeTimestamp = Production.currentTimestamp - 10;
		DataLoader.SaveProfile();
		Restart();
		Assert.Equal(2, PItem.GetAll<PMine>()[0].level);
	}

	/// <summary>Drags the selected building's island so that its corner lands on the cell.</summary>
	static void Drag(CityBuilding building, Vector3 cell)
	{
		// The camera first eases to the building that the tap selected.
		Engine.Run(0.5f);
		Camera camera = Camera.main;
		Transform island = building.transform.parent;
		// Pressing at the centre of the island's collider and casting onto the ground gives the
		// world point under the finger.
		Vector3 press = camera.WorldToScreenPoint(island.collider.bounds.center);
		RaycastHit grab;
		Physics.Raycast(camera.ScreenPointToRay(press), out grab, 500, LayersManager.groundMask);
		// The drag ends at that point plus cell - island.position, which moves the island by
		// exactly that offset. For example, an island at (0,0,0) sent to cell (-2,0,-2) is dragged
		// 2 units down in both x and z.
		Host.Drag(press, camera.WorldToScreenPoint(grab.point + cell - island.position));
		Engine.Run(0.3f);
	}

	[Fact]
	public void ABuildingMovedIsKeptWhereTheTownStaysWholeAndItsPlaceIsSaved()
	{
		StartGame();
		CityBuilding store = Building(119), mine = Building(114);
		Tap(store);
		Drag(store, new Vector3(-2f, 0f, -2f));
		Assert.Equal(new Vector3(-2f, 0f, -2f), store.transform.parent.position);
		// A tap on the selected building leaves it where it is; a drag of one cell moves it one.
		Tap(store);
		Assert.Equal(new Vector3(-2f, 0f, -2f), store.transform.parent.position);
		Drag(store, new Vector3(-3f, 0f, -2f));
		Assert.Equal(new Vector3(-3f, 0f, -2f), store.transform.parent.position);

		Tap(mine);
		Drag(mine, new Vector3(-12f, 0f, -12f));
		// Dragged far off the town, the mine is not placed at the cell and ends at (-2,0,0)
		// instead.
		Assert.Equal(new Vector3(-2f, 0f, 0f), mine.transform.parent.position);

		DataLoader.SaveProfile();
		Restart();
		// Only the store's last place, (-3,0,-2), is checked after the restart.
		Assert.Equal(new Vector3(-3f, 0f, -2f), PItem.GetAll<PStore>()[0].pos);
	}

	[Fact]
	public void APressHeldStillAndLetGoLeavesTheNextPanWhole()
	{
		StartGame();
		Engine.Run(1f);
		Transform camera = Camera.main.transform;
		// Screen pixels: the first drag, from (900,150) to (820,190), must move the camera by more
		// than one unit.
		Vector3 at = new Vector3(900f, 150f, 0f), to = new Vector3(820f, 190f, 0f);
		Vector3 start = camera.position;
		Host.Drag(at, to);
		float pan = (camera.position - start).magnitude;
		Assert.True(pan > 1f, pan.ToString());
		// A press held still turns into a click; let go for a frame, the next pan is a whole one.
		foreach(int held in new[] { 10, 11 })
		{
			Input.SetMouse(to, true);
			for(int i = 0; i < held; i++)
				Engine.Step();
			Input.SetMouse(to, false);
			Engine.Step();
			start = camera.position;
			Host.Drag(to, at);
			// Moving at least 90% of the first pan shows that the held press did not eat into the
			// next drag.
			Assert.True((camera.position - start).magnitude > pan * 0.9f, held + " " + (camera.position - start).magnitude + " " + pan);
			Host.Drag(at, to);
		}
	}

	static Vector3[] Places(CityWall[] walls)
	{
		return walls.Select(w => w.transform.parent.position).ToArray();
	}

	[Fact]
	public void ARowOfWallsIsDraggedAndTurnedAsOneAndKeptOnlyWhereTheTownStaysWhole()
	{
		StartGame();
		Buy((int)ID.CityWall);
		// Each confirm places one wall and keeps the menu on the next one, so three presses build
		// a row along x at z = -1.
		for(int i = 0; i < 3; i++)
		{
			Press("FloatingConstructionMenu.Confirm");
			Engine.Run(0.2f);
		}
		Press("FloatingConstructionMenu.Cancel");
		Engine.Run(1f);
		CityWall[] walls = PItem.GetAll<PBuilding>().FindAll(b => b.id == 118).Select(b => (CityWall)b.unit).ToArray();
		Assert.Equal(new[] { new Vector3(-1f, 0f, -1f), new Vector3(0f, 0f, -1f), new Vector3(1f, 0f, -1f) }, Places(walls));

		// The middle piece's interact takes its whole row, which then moves as one.
		Tap(walls[1]);
		Assert.True(Field<UIButton>(GUIManager.instance, "buildingInteractButton").gameObject.activeSelf);
		Press("GUIManager.BuildingInteract");
		Assert.Equal(3, GUIManager.instance.currentBuildings.Count);
		// Dragging the middle piece to x = 2 shifts the whole row by +2 in x, from -1..1 to 1..3.
		Drag(walls[1], new Vector3(2f, 0f, -1f));
		Vector3[] moved = { new Vector3(1f, 0f, -1f), new Vector3(2f, 0f, -1f), new Vector3(3f, 0f, -1f) };
		Assert.Equal(moved, Places(walls));
		// Off the town the row is put back.
		Drag(walls[1], new Vector3(2f, 0f, -6f));
		Assert.Equal(moved, Places(walls));

		// Interact again turns the row a quarter; each piece shows its joint with the piece at -z.
		Press("GUIManager.BuildingInteract");
		Engine.Run(0.2f);
		// After the turn the row lies along z at x = 1, from z = -3 to -1. The piece that was at
		// (3,0,-1) ends at (1,0,-1).
		Vector3[] turned = { new Vector3(1f, 0f, -3f), new Vector3(1f, 0f, -2f), new Vector3(1f, 0f, -1f) };
		Assert.Equal(turned, Places(walls));
		// The first piece, lowest in z, has no piece below it, so it alone shows the sprite "Wall
		// 1 0".
		Assert.Equal(new[] { "Wall 1 0", "Wall 1 2", "Wall 1 2" }, walls.Select(w => w.GetComponentInChildren<SpriteRenderer>().sprite.name));

		DataLoader.SaveProfile();
		Restart();
		Assert.Equal(turned, PItem.GetAll<PBuilding>().FindAll(b => b.id == 118).Select(b => b.pos));
	}

	[Fact]
	public void EachBuildingsInteractOpensItsOwnWindowOrAction()
	{
		StartGame();
		// Building 51's interact opens the info view, 55 the map, 44 the hero window and 43 the
		// barrack. Half a second between taps lets each window settle.
		Tap(Building(51));
		Press("GUIManager.BuildingInteract");
		Assert.True(GUIManager.inInfo);
		Assert.False(GUIManager.inMap);
		Engine.Run(0.5f);
		Tap(Building(55));
		Press("GUIManager.BuildingInteract");
		Assert.True(GUIManager.inMap);
		Engine.Run(0.5f);
		Tap(Building(44));
		Press("GUIManager.BuildingInteract");
		Assert.True(GUIHeroWindow.instance.toggle.value);
		Engine.Run(0.5f);
		Tap(Building(43));
		Press("GUIManager.BuildingInteract");
		Assert.True(GUIManager.inBarrack);

		// The barrack's notification of free room leads to the same window.
		Press("ScrollMenu.CloseButton");
		FloatingGUI.instance.UseViaNotification(Building(43));
		Assert.True(GUIManager.inBarrack);
	}

	[Fact]
	public void MinesProduceUpToTheirCapacityAndCollectingFillsTheFreeStorage()
	{
		StartGame();
		var mine = (PMine)Building(114).pData;
		int capacity = mine.currentCapacity;
		// Each round marks the production timer as expired and scans once. The five extra rounds
		// show that the amount stays capped at capacity.
		for(int i = 0; i < capacity + 5; i++)
		{
			mine.finishTimestamp = Production.currentTimestamp - 1;
			Production.MineQueueScan(mine);
		}
		Assert.Equal(capacity, mine.resourceAmount);

		int space = Production.GetResourceSpace(ResourceType.Gold);
		// With only 30 gold of free storage, collecting fills gold to its limit, leaves capacity -
		// 30 in the mine and shows a no-storage warning.
		Production.SetResource(ResourceType.Gold, Production.resourceLimits[ResourceType.Gold] - 30);
		Tap(Building(114));
		Press("GUIManager.BuildingInteract");
		Assert.Equal(Production.resourceLimits[ResourceType.Gold], PPlayer.resources[ResourceType.Gold]);
		Assert.Equal(capacity - 30, mine.resourceAmount);
		Assert.Contains(TextGUI.instance.GetComponentsInChildren<UILabel>(), l => l.text == "gui_warning_nostoragespace");
	}

	[Fact]
	public void AnEmptiedMinesNotificationFadesAway()
	{
		StartGame();
		Press("FloatingNotification Gold Mine 1");
		Engine.Run(2f);
		// Pressing the same notification again fails once it has faded out.
		Assert.False(Host.Press("FloatingNotification Gold Mine 1"));
	}

	[Fact]
	public void FinishingAnUpgradeNowCostsGemsOrOpensTheBankWhenThereAreTooFew()
	{
		StartGame();
		var store = (PStore)Building(119).pData;
		Upgrade(store.unit as CityBuilding);
		int gems = PPlayer.resources[ResourceType.Gem];
		// The expected price comes from the store's upgrade time, and the check below allows one
		// gem either way.
		int price = Mathf.CeilToInt(GamePricing.speedUpPrice(Production.GetBuildingUpgradeTime(store)));
		Tap(store.unit as CityBuilding);
		Press("GUIManager.BuildingFinishUpgrade");
		Press("PopupGUI.Confirm");
		Engine.Run(0.2f);
		Assert.Equal(2, store.level);
		Assert.InRange(PPlayer.resources[ResourceType.Gem], gems - price - 1, gems - price + 1);
		// Its progress bar fades out and goes.
		Engine.Run(1.5f);
		Assert.DoesNotContain("FloatingProgress", Look());

		// With no gems, finishing the barrack's upgrade now opens the bank instead and leaves the
		// barrack at level 1.
		Production.SetResource(ResourceType.Gem, 0);
		Production.SetResource(ResourceType.Wood, 100);
		Upgrade(Building(43));
		Tap(Building(43));
		Press("GUIManager.BuildingFinishUpgrade");
		Press("PopupGUI.Confirm");
		Assert.True(GUIManager.inBankMenu);
		Assert.Equal(1, Building(43).pData.level);
	}
}
