using System.Linq;
using UnityEngine;
using Xunit;

public class DefenseTests : Scene
{
	DefenseUManager units;

	/// <summary>Taps the port and its defense button, and confirms: the defense tutorial is done.</summary>
	void Defend()
	{
		PPlayer.tutorialComplete[TutorialLines.defTutor] = true;
		CityBuilding port = (CityBuilding)PItem.GetAll<PBuilding>().Find(b => b.id == 55).unit;
		CityTests.Tap(port);
		Press("GUIManager.PortalDefense");
		Press("PopupGUI.Confirm");
		Engine.Run(4f);
		Assert.Equal("DefenseScene", Application.loadedLevelName);
		units = (DefenseUManager)Static.instance.uManager;
	}

	/// <summary>Starts the coming wave and lets the fight run until the wave is beaten or the defense ends.</summary>
	void Wave()
	{
		int wave = units.generator.getWaves[0];
		Press("GUIManager.StartCombat");
		for(float t = 0f; t < 200f && units.generator.getWaves[0] == wave && !GUIManager.inCombatFinal; t += Time.deltaTime)
			Engine.Step();
	}

	[Fact]
	public void TheGarrisonBeatsTheWavesThatComeByBoatEachPaysItsLootAndTheLastTheRating()
	{
		StartGame();
		// Twenty swordmen of level 3 and four crossbowmen hold the town with the camp's hero.
		BattleTests.Army(20).units[0].level = 3;
		Defend();
		Assert.Equal(PItem.GetAll<PUniqueUnit>().Count, units.generator.tiles.Count);
		Assert.Equal(25, units.getUnitsByTeam(UnitTeam.Attackers).Count(u => u is Attacker));

		// Wave n comes in n boats of five and pays 50·n of gold, wood and stone in turn; what is
		// won grows by 5 a wave, and a rating of 0 has nothing to lose.
		UILabel[] rates = Field<UILabel[]>(GUIManager.instance, "tDefLootLabels");
		for(int wave = 1; wave <= 3; wave++)
		{
			Assert.Equal(new[] { wave, 3 }, units.generator.getWaves);
			Assert.Equal(new[] { 15 + 5 * wave + "", 50 * wave + "", "-0" }, rates.Take(3).Select(l => l.text));
			Assert.False(GUIManager.inCombatFinal);
			Wave();
			Assert.Equal(wave * (wave + 1) / 2, Object.FindObjectsOfType<BoatWave>().Length);
			Assert.Equal(5 * wave, Field<int>(units.generator, "waveSize"));
			Assert.Empty(units.getUnitsByTeam(UnitTeam.Defenders));
		}
		Assert.Equal(100, units.resourcesLoot[ResourceType.Wood]);
		Assert.True(units.resourcesLoot[ResourceType.Stone] >= 150 && units.resourcesLoot[ResourceType.Gold] > 50);
		Assert.Equal(20 + 10, PPlayer.resources[ResourceType.RatingTD]);
		Assert.True(Field<GameObject>(GUIManager.instance, "combatFinalVictoryFold").activeInHierarchy);
		Press("GUIManager.CombatFinalContinue");
		Engine.Run(4f);
		Assert.Equal("NewCity", Application.loadedLevelName);

		// Right after a defense the next one waits: the popup offers no confirmation.
		CityTests.Tap(CityTests.Building(55));
		Press("GUIManager.PortalDefense");
		Assert.False(Host.Press("PopupGUI.Confirm"));
		Assert.Equal("gui_towndefense_wait", Field<UILabel>(PopupGUI.instance, "characterConfirmDescriptionLabel").text);
		Press("PopupGUI.Cancel");
	}

	[Fact]
	public void ATownWhoseGarrisonIsDismissedFallsAndLosesItsRating()
	{
		StartGame();
		Production.SetResource(ResourceType.RatingTD, 100);
		// The barrack's five swordmen are dismissed through its window; the camp's hero is left.
		CityTests.Tap(CityTests.Building(43));
		Press("GUIManager.BuildingInteract");
		UnitIcon swordmen = GUIBarrackWindow.instance.aUnitIcons.list.Cast<UnitIcon>().First(i => i.gameObject.activeSelf && i.ut.ID == 30);
		Press(swordmen, "dismissButton");
		for(int i = 1; i < 5; i++)
			Press("PopupGUI.UnitRangePlus");
		Press("PopupGUI.UnitRangeConfirm");
		Press("ScrollMenu.CloseButton");
		Defend();
		Assert.Single(units.getUnitsByTeam(UnitTeam.Attackers).OfType<Attacker>());

		// The hero cannot hold: he falls, a wave stays until its time is out, and the defense is lost
		// with 10 of the rating and 1 more for each 100 of it.
		for(int wave = 1; wave <= 3 && !GUIManager.inCombatFinal; wave++)
			Wave();
		Assert.True(GUIManager.inCombatFinal);
		Assert.Empty(units.getUnitsByTeam(UnitTeam.Attackers).OfType<Attacker>());
		Assert.NotEmpty(units.getUnitsByTeam(UnitTeam.Defenders));
		Assert.True(Field<GameObject>(GUIManager.instance, "combatFinalDefeatedFold").activeInHierarchy);
		Assert.Equal(100 - 11, PPlayer.resources[ResourceType.RatingTD]);
		Press("GUIManager.CombatFinalContinue");
		Engine.Run(4f);
		Assert.Equal("NewCity", Application.loadedLevelName);
	}
}
