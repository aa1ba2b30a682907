using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Pathfinding;
using UnityEngine;
using Xunit;

/// <summary>
/// The explore jobs, each from the city's port as a player runs it.
/// </summary>
public class ExploreTests : Scene
{
	/// <summary>The island icon of that episode and level on the port's map.</summary>
	internal static IslandIcon Island(int episode, int level)
	{
		Transform map = Field<Transform>(GUIManager.instance, "mapNode").GetChild(episode);
		return map.GetComponentsInChildren<IslandIcon>().First(i => i.levelIndex == level);
	}

	/// <summary>Presses the island's icon by its name on the screen.</summary>
	internal static void Click(IslandIcon island)
	{
		Press(island.name);
	}

	/// <summary>Sails from the port to the next island, generated from that seed.</summary>
	internal static ExploreSManager Sail(int seed = 0)
	{
		if(seed != 0)
			PPlayer.savedScenarios["Explore_0_1"] = new PExploreScenario { seed = seed };
		Press("GUIManager.PortalButton");
		Press("GUIManager.BuildingInteract");
		Click(Island(0, 1));
		Engine.Run(4f);
		return (ExploreSManager)Static.instance.sManager;
	}

	/// <summary>Sails to the first episode's last island, which is made by hand, paying its two tokens.</summary>
	internal static ExploreSManager Citadel()
	{
		PPlayer.episodeProgress[0] = 2;
		Press("GUIManager.PortalButton");
		Press("GUIManager.BuildingInteract");
		Click(Island(0, 2));
		Click(Island(0, 2));
		Engine.Run(4f);
		Assert.Equal("ExploreCitadel", Application.loadedLevelName);
		return (ExploreSManager)Static.instance.sManager;
	}

	/// <summary>Taps the point, first dragging the view until it shows the point.</summary>
	internal static void Tap(Vector3 point)
	{
		Vector3 center = new Vector3(Screen.width, Screen.height, 0f) * 0.5f;
		for(int i = 0; i < 6 && !new Rect(40f, 40f, Screen.width - 80f, Screen.height - 80f).Contains(Camera.main.WorldToScreenPoint(point)); i++)
		{
			Vector3 away = Camera.main.WorldToScreenPoint(point) - center;
			away.z = 0f;
			away = away * Mathf.Min(1f, 300f / away.magnitude);
			Input.SetMouse(center, true);
			Engine.Step();
			Input.SetMouse(center - away, true);
			Engine.Run(0.3f);
			Input.SetMouse(center - away, false);
			Engine.Run(1f);
		}
		Vector3 screen = Camera.main.WorldToScreenPoint(point);
		Assert.InRange(screen.x, 0f, Screen.width);
		Assert.InRange(screen.y, 0f, Screen.height);
		Host.Tap(screen);
	}

	[Fact]
	public void TappingTheGroundWalksTheHeroThereWithItsSidekick()
	{
		StartGame();
		ExploreSManager island = Sail(6);
		Hero hero = island.hero;
		Tap(new Vector3(4f, 0f, -4f));
		// Two more taps on the way: still one loop plans the hero's way, every half second.
		Vector3 screen = Camera.main.WorldToScreenPoint(new Vector3(4f, 0f, -4f));
		Host.Tap(screen);
		Host.Tap(screen);
		var queue = Field<List<Path>>(AstarPath.active, "queue");
		int plans = 0;
		for(int i = 0; i < 20; i++)
		{
			Engine.Step();
			plans += queue.Count(p => Field<OnPathDelegate>(p, "callback").Target == hero);
		}
		Assert.InRange(plans, 1, 3);
		Engine.Run(5f);
		Assert.True((hero.transform.position - new Vector3(4f, 0f, -4f)).magnitude < 0.5f, hero.transform.position.ToString());
		Assert.True((hero.sidekick.transform.position - hero.transform.position).magnitude < 3f);

		// A tap on the water beyond the island's edge: the hero stops on the shore.
		Tap(new Vector3(4f, 0f, -12f));
		Engine.Run(5f);
		Assert.InRange(hero.transform.position.z, -6.5f, -5f);
	}

	[Fact]
	public void ATappedChestIsOpenedByTheHeroAndPaysItsLootOnce()
	{
		StartGame();
		ExploreSManager island = Sail(8);
		// On the island the map is gone, and the town's buttons with it.
		Assert.False(Host.Press("Island 0 1"));
		Assert.False(Host.Press("GUIManager.ShowShopMenu"));
		Loot wood = island.map.loot[0], key = island.map.loot[1];
		Assert.Equal(Loot.LootType.wood, wood.dropType);
		Assert.Equal(Loot.LootType.keystone, key.dropType);
		Production.SetResource(ResourceType.Wood, 40);
		int stock = 40;
		Tap(wood.transform.position + Vector3.up * 0.5f);
		Engine.Run(6f);
		Assert.True(wood.isLooted);
		Assert.Equal(stock + 25, PPlayer.resources[ResourceType.Wood]);
		Assert.False(wood.gameObject.activeSelf);
		// The chest hidden, its opener stands again.
		Assert.Equal(Mover.anim.stay, Field<Mover.anim>(island.champion, "curAnimation"));
		Tap(key.transform.position + Vector3.up * 0.5f);
		Engine.Run(6f);
		Assert.True(key.isLooted);
		Assert.Equal(AltarState.off, island.map.roads[0].altar.state);

		// Tapping where the opened chest stood walks there and pays nothing more; home and back, it stays opened.
		Tap(wood.transform.position + Vector3.up * 0.5f);
		Engine.Run(4f);
		Assert.Equal(stock + 25, PPlayer.resources[ResourceType.Wood]);
		Press("GUIManager.OnGoHomeButton");
		Engine.Run(4f);
		Assert.Equal("NewCity", Application.loadedLevelName);
		Assert.False(Host.Press("Island 0 1"));
		island = Sail();
		Assert.True(island.map.loot[0].isLooted);
		Assert.True(island.map.loot[1].isLooted);
		Assert.False(island.map.loot[2].isLooted);
		Assert.Equal(stock + 25, PPlayer.resources[ResourceType.Wood]);
	}

	[Fact]
	public void ALitAltarOpensItsRoadAndTheCloudsWaitForTheEnemies()
	{
		StartGame();
		ExploreSManager island = Sail(8);
		MapManager.Road road = island.map.roads[0];
		Assert.Equal(AltarState.locked, road.altar.state);
		GameObject cloudBanks = island.GetComponentInChildren<BorderClouds>().gameObject;

		// A tap on the next area, across the water: no way leads there and the hero stays.
		Tap(new Vector3(16f, 0f, 0f));
		Engine.Run(8f);
		Assert.Equal(Vector3.zero, island.hero.transform.position);
		// The locked altar lights nothing until its keystone is found.
		Tap(road.altar.transform.position + Vector3.up * 0.5f);
		Engine.Run(6f);
		Assert.Equal(AltarState.locked, road.state);
		Assert.False(road.blocks[0].activeSelf);

		Tap(island.map.loot[1].transform.position + Vector3.up * 0.5f);
		Engine.Run(6f);
		Tap(road.altar.transform.position + Vector3.up * 0.5f);
		Engine.Run(6f);
		Assert.Equal(AltarState.on, road.state);
		Assert.True(road.blocks[0].activeSelf);
		Tap(new Vector3(16f, 0f, 0f));
		Engine.Run(10f);
		Assert.True((island.hero.transform.position - new Vector3(16f, 0f, 0f)).magnitude < 0.5f, island.hero.transform.position.ToString());
		Assert.True(cloudBanks);
	}

	[Fact]
	public void APaidBridgeIsBuiltBlockByBlockAndTheWayCrossesIt()
	{
		StartGame();
		ExploreSManager island = Sail(3);
		Bridge bridge = island.map.buildable[0];
		Vector3 trig = bridge.transform.position + new Vector3(2f, 0.5f, 2f);
		Assert.All(bridge.blocksToBuild, b => Assert.False(b.gameObject.activeSelf));

		// Too little wood: the shortage popup is cancelled and nothing is built.
		Production.SetResource(ResourceType.Wood, 20);
		Tap(trig);
		Press("PopupGUI.Cancel");
		Engine.Run(1f);
		Assert.False(bridge.isBuilt);
		Production.SetResource(ResourceType.Wood, 80);
		Tap(trig);
		Assert.Equal(30, PPlayer.resources[ResourceType.Wood]);
		Assert.True(bridge.isBuilt);
		Engine.Run(4f);
		Assert.True(bridge.blocksToBuild[0].gameObject.activeSelf);
		Assert.False(bridge.blocksToBuild[1].gameObject.activeSelf);
		Engine.Run(6f);
		Assert.All(bridge.blocksToBuild, b => Assert.True(b.gameObject.activeSelf));
		Tap(new Vector3(16f, 0f, 0f));
		Engine.Run(10f);
		Assert.True((island.hero.transform.position - new Vector3(16f, 0f, 0f)).magnitude < 0.5f, island.hero.transform.position.ToString());
	}

	[Fact]
	public void AHeroHiddenWhileWalkingWalksAgainOnceShown()
	{
		StartGame();
		ExploreSManager island = Sail(6);
		Hero hero = island.hero;
		Tap(new Vector3(4f, 0f, -4f));
		Engine.Run(0.5f);
		// A scenario that does not stop the units hides the walking hero and shows it again.
		SceneScenario scene = Host.Scenario("isl",
			new SceneAction { id = 0, actor = hero.gameObject, action = CinematicAction.hide },
			new SceneAction { id = 1, actor = hero.gameObject, action = CinematicAction.actorOn });
		scene.nonStop = true;
		scene.loadScene();
		Engine.Run(1f);
		Assert.True(hero.gameObject.activeSelf);
		Tap(new Vector3(4f, 0f, -4f));
		Engine.Run(5f);
		Assert.True((hero.transform.position - new Vector3(4f, 0f, -4f)).magnitude < 0.5f, hero.transform.position.ToString());
	}

	[Fact]
	public void AnIslandWhoseSceneHoldsNoHeroesIsStillRestoredFromItsSave()
	{
		StartGame();
		var build = (System.Action)System.Delegate.CreateDelegate(typeof(System.Action), typeof(Host).GetMethod("BuildExplore", BindingFlags.NonPublic | BindingFlags.Static));
		Engine.RegisterScene("ExploreNextGen", () =>
		{
			build();
			ExploreSManager scene = Object.FindObjectsOfType<ExploreSManager>()[0];
			scene.champion = scene.enchantress = null;
		});
		PPlayer.savedScenarios["Explore_0_1"] = new PExploreScenario { seed = 8, looted = { true } };
		ExploreSManager island = Sail();
		Assert.Null(island.hero);
		Assert.True(island.map.loot[0].isLooted);
		Assert.False(island.map.loot[1].isLooted);
	}

	[Fact]
	public void TheHeroReinitedKeepsOneMoverAndTheSceneShownAgainLeavesThePersistentObject()
	{
		StartGame();
		ExploreSManager island = Sail(6);
		island.reInitHero();
		island.reInitHero();
		Engine.Step();
		Assert.Single(Camera.main.gameObject.GetComponentsInChildren<HeroMover>());
		island.HideScene();
		Assert.Same(Static.instance.transform, island.transform.parent);
		island.ShowScene();
		Assert.Null(island.transform.parent);
		Assert.True(island.gameObject.activeSelf);
	}

	/// <summary>Taps the camp, wins its battle with the army and continues.</summary>
	static void Beat(MapEnemy camp)
	{
		Tap(camp.transform.position + Vector3.up);
		Engine.Run(4f);
		Assert.Equal("BattleNextGen", Application.loadedLevelName);
		BattleTests.Deploy();
		for(int i = 0; i < 180 && Field<bool>(Static.instance.sManager, "inCombat"); i++)
			Engine.Run(1f);
		Assert.True(Field<GameObject>(GUIManager.instance, "combatFinalVictoryFold").activeInHierarchy);
		Press("GUIManager.CombatFinalContinue");
		Engine.Run(4f);
	}

	[Fact]
	public void ABeatenCampStaysBeatenOnTheIslandAndBeatingTheMainObjectiveCompletesIt()
	{
		StartGame();
		BattleTests.Army(10);
		ExploreSManager island = Sail(3);
		Beat(island.map.battles[0]);
		island = Assert.IsType<ExploreSManager>(Static.instance.sManager);
		Assert.True(island.map.battles[0].isLooted);
		Assert.True(island.map.battles[0].defeatedState.activeSelf);
		Assert.False(island.map.battles[2].isLooted);

		Assert.Same(island.map.mainObjective, island.map.battles[1]);
		Beat(island.map.battles[1]);
		Assert.Equal("NewCity", Application.loadedLevelName);
		Assert.Equal(2, PPlayer.episodeProgress[0]);
		Assert.False(PPlayer.savedScenarios.ContainsKey("Explore_0_1"));
		Press("GUIManager.PortalButton");
		Press("GUIManager.BuildingInteract");
		Assert.Equal(IslandIcon.IconState.complete, Field<IslandIcon.IconState>(Island(0, 1), "state"));
		Assert.Equal(IslandIcon.IconState.locked, Field<IslandIcon.IconState>(Island(0, 2), "state"));
	}

	[Fact]
	public void ThePortsMapUnlocksIslandsForTheirPriceAndSailsToAnOpenOne()
	{
		StartGame();
		PPlayer.episodeProgress[0] = 2;
		Press("GUIManager.PortalButton");
		Press("GUIManager.BuildingInteract");
		Assert.Equal(IslandIcon.IconState.complete, Field<IslandIcon.IconState>(Island(0, 1), "state"));
		Assert.Equal(IslandIcon.IconState.project, Field<IslandIcon.IconState>(Island(1, 0), "state"));

		// One token short of the island's two: the shortage popup is cancelled and nothing is paid.
		Production.SetResource(ResourceType.Token, 1);
		Click(Island(0, 2));
		Press("PopupGUI.Cancel");
		Assert.Equal(1, PPlayer.resources[ResourceType.Token]);
		Assert.Equal(IslandIcon.IconState.locked, Field<IslandIcon.IconState>(Island(0, 2), "state"));

		Production.SetResource(ResourceType.Token, 5);
		Click(Island(0, 2));
		int gold = PPlayer.resources[ResourceType.Gold];
		Click(Island(0, -1));
		Assert.Equal(3, PPlayer.resources[ResourceType.Token]);
		Assert.Equal(gold - GamePricing.randomUnlockPrice, PPlayer.resources[ResourceType.Gold]);
		Assert.Equal(IslandIcon.IconState.active, Field<IslandIcon.IconState>(Island(0, -1), "state"));

		// The random island's wait runs out: it is locked again.
		PPlayer.scenariosUnlock["Explore_0_-1"] = Production.currentTimestamp - 1;
		Engine.Run(1.5f);
		Assert.Equal(IslandIcon.IconState.locked, Field<IslandIcon.IconState>(Island(0, -1), "state"));

		// With no army the warning shows instead of the island.
		var stacks = PItem.GetAll<PBarrack>()[0].units;
		var army = stacks.ToList();
		stacks.Clear();
		Click(Island(0, 2));
		Assert.Equal("NewCity", Application.loadedLevelName);
		Assert.Contains(Field<UILabel[]>(TextGUI.instance, "labels"), l => l.text == "gui_warning_noarmy");
		stacks.AddRange(army);
		Click(Island(0, 2));
		Engine.Run(4f);
		Assert.Equal("ExploreCitadel", Application.loadedLevelName);
		Assert.Equal(2, ExploreSManager.currentLevel);
	}

	[Fact]
	public void OnAHandMadeIslandTheCloudsClearWhenItsAltarsAreLitAndItsEnemiesBeaten()
	{
		StartGame();
		BattleTests.Army(10);
		// The dragon's lair was beaten on an earlier visit.
		PPlayer.savedScenarios["Explore_0_2"] = new PExploreScenario { enemies = { false, true } };
		ExploreSManager island = Citadel();
		Assert.True(island.map.handMade);
		Altar first = island.map.roads[0].altar, second = island.map.roads[1].altar;
		// The second altar lies past the first one's road, which is still closed.
		Tap(second.transform.position + Vector3.up * 0.5f);
		Engine.Run(6f);
		Assert.Equal(AltarState.off, second.state);
		Tap(first.transform.position + Vector3.up * 0.5f);
		Engine.Run(6f);
		Assert.Equal(AltarState.on, first.state);
		Assert.True(island.GetComponentInChildren<BorderClouds>());

		// The camp is beaten; the clouds still wait for the second altar.
		Beat(island.map.battles[0]);
		island = Assert.IsType<ExploreSManager>(Static.instance.sManager);
		BorderClouds clouds = island.GetComponentInChildren<BorderClouds>();
		Assert.True(clouds);
		Tap(island.map.roads[1].altar.transform.position + Vector3.up * 0.5f);
		Engine.Run(6f);
		Assert.Equal(AltarState.on, island.map.roads[1].state);
		Assert.False(clouds);
	}
}
