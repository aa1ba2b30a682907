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

	/// <summary>A scenario with its steps in order, on an object that is not yet active, as a scene file holds it.</summary>
	static SceneScenario Scenario(string prefix, params SceneBasic[] steps)
	{
		var go = new GameObject(prefix);
		go.SetActive(false);
		SceneScenario scenario = go.AddComponent<SceneScenario>();
		scenario.dialogPrefix = prefix;
		foreach(SceneBasic step in steps)
		{
			step.triggers = step.triggers ?? new List<ScenarioTrigger>();
			scenario.ids.Add(step.id);
			if(step is TutorialStep)
				scenario.tutor.Add((TutorialStep)step);
			else if(step is SceneTalk)
				scenario.talks.Add((SceneTalk)step);
			else if(step is SceneAction)
				scenario.acts.Add((SceneAction)step);
			else
				scenario.focus.Add((SceneFocus)step);
		}
		return scenario;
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
	public void ABattlesScenarioRunsItsStepsOnTheirTriggersAndCompletesTutorialLines()
	{
		StartGame();
		PPlayer.tutorialComplete[TutorialLines.usePortal] = false;
		Static.instance.LoadScene(new SceneParam { sceneName = "BattleNextGen" });
		while(Application.loadedLevelName != "BattleNextGen")
			Engine.Step();
		// The scene holds its scenario, which the battle starts: two dialogs, a focus when the orc
		// is half dead, the goblin's walk, a highlight on the hero's button, then the city and the
		// defense tutorial lines as side scripts.
		var units = (BattleUManager)Static.instance.uManager;
		DamageDealer orc = units.units.OfType<DamageDealer>().First(u => u.data.ID == 3);
		Attacker goblin = units.units.OfType<Attacker>().First(u => u.data.ID == 1);
		GameObject place = new GameObject("Place");
		place.transform.position = goblin.transform.position + new Vector3(0f, 0f, -2f);
		SceneScenario city = Scenario("city", new SceneTalk { id = 0, leftFace = SceneTalk.TalkerFace.enchantress, tail = DialogTail.left });
		SceneScenario defense = Scenario("def", new SceneTalk { id = 0, leftFace = SceneTalk.TalkerFace.champion, tail = DialogTail.left });
		city.sideScript = defense.sideScript = true;
		city.ttrLine = TutorialLines.usePortal;
		defense.ttrLine = TutorialLines.defTutor;
		defense.mainStep = 0;
		SceneScenario main = Scenario("tut",
			new SceneTalk { id = 0, leftFace = SceneTalk.TalkerFace.champion, tail = DialogTail.left },
			new SceneTalk { id = 1, rightFace = SceneTalk.TalkerFace.orc, tail = DialogTail.right, subFinal = true, triggers = On(TriggerType.timeSkip, null, 1f) },
			new SceneFocus { id = 2, target = orc.transform, triggers = On(TriggerType.unitHP, orc.gameObject, 50f) },
			new SceneAction { id = 3, actor = goblin.gameObject, target = place, action = CinematicAction.walk },
			new TutorialStep { id = 4, tapMarker = orc.transform, markerSize = new Vector2(100f, 100f), triggers = On(TriggerType.faceButton) },
			new SceneAction { id = 5, actor = city.gameObject, action = CinematicAction.oldScene },
			new SceneAction { id = 6, actor = defense.gameObject, action = CinematicAction.oldScene });
		foreach(SceneScenario scenario in new[] { city, defense, main })
			scenario.gameObject.SetActive(true);
		Engine.Step();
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
		Press("GUIManager.StartCombat");
		foreach(int step in new[] { 2, 3 })
		{
			Assert.Equal(step, main.currentStep);
			orc.TakeDamage(orc.data.maxHP[orc.idx] * 3 / 10);
		}
		for(int i = 0; i < 10 && main.currentStep == 3; i++)
			Engine.Run(1f);
		Assert.True((goblin.transform.position - place.transform.position).magnitude < 0.2f);

		// The hero's button is the one to press: the highlight is not shown before it.
		HighLighting highlight = GUIManager.instance.transform.root.GetComponentInChildren<HighLighting>();
		Assert.False(Host.Press("HighLighting.RegionTap"));
		Assert.Equal(4, main.currentStep);
		Assert.True(GUIManager.guiLocked);
		Press(Field<GUIItemList>(GUIManager.instance, "heroIcons").list[0], "iconSprite");
		Assert.True(Field<GameObject>(highlight, "overlay").activeSelf);
		Press("HighLighting.RegionTap");

		// The side scripts complete their lines, and the defense tutorial goes on in its scene.
		Assert.Equal("city_0 left", Said());
		Assert.False(Player.cityTutorialComplete);
		Tap();
		Assert.True(Player.cityTutorialComplete);
		Assert.Equal("def_0 left", Said());
		Assert.True(Player.defTutorialComplete);
		Tap();
		Engine.Run(4f);
		Assert.Equal("DefenseScene", Application.loadedLevelName);
		Assert.True(Player.TDAvaliable);
	}

	[Fact]
	public void StepsWaitForTheirBuildingTappedTheirBuildingBuiltAndTheirChestOpened()
	{
		StartGame();
		// No scene manager of the city starts a scenario: the test starts it as the battle's and the island's do.
		SceneScenario city = Scenario("city",
			new SceneTalk { id = 0, triggers = On(TriggerType.buildingTap, null, 0f, 51) },
			new SceneTalk { id = 1, triggers = On(TriggerType.buildingBuild, null, 0f, 116) });
		city.gameObject.SetActive(true);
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
		SceneScenario island = Scenario("isl", new SceneTalk { id = 0, subFinal = true }, opened);
		island.gameObject.SetActive(true);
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
