using System.Collections.Generic;
using System.Linq;
using Prime31;
using UnityEngine;
using Xunit;

public class TutorialTests : Scene
{
	/// <summary>A step's one trigger; a button trigger is the hero's button.</summary>
	static List<ScenarioTrigger> On(TriggerType type, GameObject target = null, float value = 0f, int building = 0)
	{
		return new List<ScenarioTrigger> { new ScenarioTrigger { type = type, target = target, trigValue = value, button = GUIManager.TutorialButton.Hero, buildingID = (ID)building } };
	}

	/// <summary>Taps the dialog once it is shown.</summary>
	static void Tap()
	{
		Engine.Run(1f);
		Press("GUIManager.DialogClick");
	}

	static string Said()
	{
		return Field<string>(GUIManager.instance, "speechKey") + " " + Field<DialogTail>(GUIManager.instance, "tail");
	}

	[Fact]
	public void ANewPlayerPicksAHeroAndANameAndLearnsToFightOnTheFirstIslandBeforeTheTownAppears()
	{
		StartGame("DefaultProfile");
		// The hero pick, then the name, whose default is refused; the map waits for them.
		Assert.False(Host.Press("Island 0 0"));
		Press("GUIManager.PickRightHero");
		Press("GUIManager.Confirm");
		Engine.Run(1f);
		Press("UIInput.Submit");
		Assert.Contains(TextGUI.instance.GetComponentsInChildren<UILabel>(), l => l.text == "gui_warning_nameinputerror");
		Host.Type("Ada");
		Assert.Equal("Ada", PPlayer.name);
		Assert.DoesNotContain("gui_heropick", Look());
		Assert.Equal(85, PItem.GetAll<PHeroCamp>()[0].hero.id);
		Assert.Empty(CityBuilding.buildingList);

		// The empty town's menu is closed: its map is open, with no close, and leads to the first
		// island, whose camp holds the tutorial's battle.
		Engine.Run(1f);
		Assert.False(Host.Press("GUIManager.ShowShopMenu"));
		Assert.False(Host.Press("ScrollMenu.CloseButton"));
		Press("Island 0 0");
		Engine.Run(4f);
		Assert.Equal("ExploreTutorial", Application.loadedLevelName);
		ExploreTests.Tap(((ExploreSManager)Static.instance.sManager).map.mainObjective.transform.position + Vector3.up);
		Engine.Run(4f);
		Assert.Equal("BattleTutorial", Application.loadedLevelName);
		SceneScenario main = Static.instance.sScenario;
		Assert.Equal("tut_0 left", Said());
		Assert.Equal(((MeleeData)Data.GetByID(86)).mainImage, Field<Sprite>(GUIManager.instance, "leftCharacter"));

		// A second tap while the next dialog waits for its time is the old dialog's, and is dropped.
		Tap();
		Press("GUIManager.DialogClick");
		Assert.Equal("tut_0 left", Said());
		Engine.Run(1f);
		Assert.Equal("tut_1 right", Said());
		Assert.Equal(((MeleeData)Data.GetByID(3)).mainImage, Field<Sprite>(GUIManager.instance, "rightCharacter"));
		Tap();
		Assert.DoesNotContain("tut_1", Look());
		// The army lands; once the orc is half beaten the camera shows it and the goblin walks.
		Press("GUIManager.StartCombat");
		Press("CombatIconBarrack 0 button");
		ExploreTests.Tap(new Vector3(7f, 0f, 0f));
		for(int i = 0; i < 60 && main.currentStep != 4; i++)
			Engine.Run(1f);
		var units = (BattleUManager)Static.instance.uManager;
		Attacker goblin = units.units.OfType<Attacker>().First(u => u.data.ID == 1);
		Assert.True((goblin.transform.position - ((SceneAction)main.getByID(3)).target.transform.position).magnitude < 0.2f);

		// The hero's button is the one to press: the highlight is not shown before it.
		HighLighting highlight = GUIManager.instance.transform.root.GetComponentInChildren<HighLighting>();
		Assert.False(Host.Press("HighLighting.RegionTap"));
		Assert.True(GUIManager.guiLocked);
		Press(Field<GUIItemList>(GUIManager.instance, "heroIcons").list[0], "iconSprite");
		Assert.True(Field<GameObject>(highlight, "overlay").activeSelf);
		Press("HighLighting.RegionTap");

		// The side scripts complete their lines; the scenario's end wins the battle, which ends
		// the first island and the combat tutorial; the defense tutorial goes on in its scene.
		Assert.Equal("city_0 left", Said());
		Assert.False(Player.cityTutorialComplete);
		Tap();
		Assert.True(Player.cityTutorialComplete);
		Engine.Run(1.5f);
		Assert.Equal("def_0 left", Said());
		Assert.True(Player.defTutorialComplete);
		Assert.True(Player.combatTutorialComplete);
		Assert.True(Field<GameObject>(GUIManager.instance, "combatFinalVictoryFold").activeInHierarchy);
		Tap();
		Engine.Run(4f);
		Assert.Equal("DefenseScene", Application.loadedLevelName);
		Assert.True(Player.TDAvaliable);

		// Home again, the town stands with its menu, and its port offers the defense.
		Press("GUIManager.CancelCombat");
		Engine.Run(4f);
		Assert.Equal("NewCity", Application.loadedLevelName);
		Assert.True(GUIManager.inTown);
		CityTests.Tap(CityTests.Building(55));
		Press("GUIManager.PortalDefense");
	}

	[Fact]
	public void StepsWaitForTheirBuildingTappedTheirBuildingBuiltAndTheirChestOpened()
	{
		StartGame();
		// No scene manager of the city starts a scenario: the test starts it as the battle's and the island's do.
		SceneScenario city = Host.Scenario("city",
			new SceneTalk { id = 0, triggers = On(TriggerType.buildingTap, null, 0f, 51) },
			new SceneTalk { id = 1, triggers = On(TriggerType.buildingBuild, null, 0f, 116) });
		city.loadScene();
		Engine.Run(1f);
		// Only the castle answers a tap: the mine's is dropped.
		CityTests.Tap(CityTests.Building(114));
		Assert.Equal(" none", Said());
		CityTests.Tap(CityTests.Building(51));
		Tap();
		Assert.Equal(1, city.currentStep);

		// A sawmill built is not the quarry that the step waits for.
		foreach(int id in new[] { 115, 116 })
		{
			Assert.Equal("city_0 none", Said());
			CityTests.Buy(id);
			Press("FloatingConstructionMenu.Confirm");
			Engine.Run(0.2f);
			CityTests.Finish(PItem.GetAll<PBuilding>().Last());
		}
		Assert.Equal("city_1 none", Said());
		Tap();
		Assert.Equal(int.MaxValue, city.currentStep);
		// The castle's tap hook went with its step.
		CityTests.Tap(CityTests.Building(51));
		Engine.Run(1f);
		Assert.Equal("city_1 none", Said());

		// On the island, the step waits for its chest, not for another one.
		PPlayer.savedScenarios["Explore_0_1"] = new PExploreScenario { seed = 8 };
		Press("GUIManager.PortalButton");
		Press("GUIManager.BuildingInteract");
		ExploreTests.Click(ExploreTests.Island(0, 1));
		while(Application.loadedLevelName != "ExploreNextGen")
			Engine.Step();
		SceneTalk opened = new SceneTalk { id = 1, triggers = On(TriggerType.objectUse) };
		SceneScenario island = Host.Scenario("isl", new SceneTalk { id = 0, subFinal = true }, opened);
		Engine.Run(3f);
		// The generated island's chests stand once it has started.
		MapManager map = ((ExploreSManager)Static.instance.sManager).map;
		opened.triggers[0].target = map.loot[0].gameObject;
		Tap();
		ExploreTests.Tap(map.loot[1].transform.position + Vector3.up * 0.5f);
		Engine.Run(6f);
		Assert.Equal("isl_0 none", Said());
		ExploreTests.Tap(map.loot[0].transform.position + Vector3.up * 0.5f);
		Engine.Run(6f);
		Assert.Equal("isl_1 none", Said());
	}

	[Fact]
	public void AResumedScenarioPlacesTheWalkerOfAnEarlierStepAndAStandaloneStepShowsItsTarget()
	{
		StartGame();
		ExploreSManager island = ExploreTests.Sail(6);
		Hero hero = island.hero;
		GameObject place = new GameObject("Place");
		place.transform.position = new Vector3(2f, 0f, -2f);
		// Resumed at its second step, the scenario replays the first one's walk: the hero is
		// placed where it ends.
		SceneScenario scene = Host.Scenario("isl",
			new SceneAction { id = 0, actor = hero.gameObject, target = place, action = CinematicAction.walk, performOnLoad = true },
			new SceneTalk { id = 1 });
		scene.currentStep = 1;
		scene.loadScene();
		Assert.Equal(place.transform.position, hero.transform.position);
		Engine.Run(1f);
		Assert.Equal(place.transform.position, hero.transform.position);

		// A step of no scenario, as a hint plays, shows the actor and its target.
		GameObject actor = new GameObject("Actor"), target = new GameObject("Target");
		actor.SetActive(false);
		target.SetActive(false);
		new SceneAction { id = -1, actor = actor, target = target, action = CinematicAction.actorOn, subFinal = true, triggers = new List<ScenarioTrigger>() }.play();
		Assert.True(actor.activeSelf);
		Assert.True(target.activeSelf);
	}

	[Fact]
	public void TheGemBankShowsFiveOffersAndAddsGemsOnlyWhenTheStoreAnswersPaid()
	{
		StartGame();
		int gems = PPlayer.resources[ResourceType.Gem];
		Press("GUIManager.ShowBankMenu");
		Assert.True(GUIManager.inBankMenu);
		var cards = Field<GUIItemList>(GUIManager.instance, "gemCards");
		Assert.Equal(5, cards.activeCount);
		Assert.Equal(new[] { "$0.99", "$1.99", "$4.99", "$9.99", "$19.99" }, cards.list.Select(c => Field<UILabel>(c, "priceLabel").text));
		Assert.StartsWith("4000 ", Field<UILabel>(cards.list[4], "amountLabel").text);

		// The billing stand-in answers not paid: no gems, and the game says so, for each offer.
		foreach(int offer in new[] { 0, 3 })
			Press(cards.list[offer], "buyButton");
		Assert.Equal(gems, PPlayer.resources[ResourceType.Gem]);
		Assert.Equal(2, TextGUI.instance.GetComponentsInChildren<UILabel>(true).Count(l => l.text == "gui_warning_purchasefailed"));

		// Paid, as only a test's own call makes it: 250 gems and their 5% bonus.
		GoogleIAB.answerPaid = true;
		Press(cards.list[1], "buyButton");
		Assert.Equal(gems + 262, PPlayer.resources[ResourceType.Gem]);
	}

	public override void Dispose()
	{
		GoogleIAB.answerPaid = false;
		base.Dispose();
	}
}
