using System.Linq;
using UnityEngine;
using Xunit;

public class DefenseTests : Scene
{
	[Fact]
	public void ThePortsDefenseSendsWavesByBoatThatPayWhenBeatenAndRaiseTheRating()
	{
		StartGame();
		// The defense tutorial is done (TutorialTests completes its line), so the port offers it.
		PPlayer.tutorialComplete[TutorialLines.defTutor] = true;
		CityBuilding port = (CityBuilding)PItem.GetAll<PBuilding>().Find(b => b.id == 55).unit;
		CityTests.Tap(port);
		Press("GUIManager.PortalDefense");
		Press("PopupGUI.Confirm");
		Engine.Run(4f);
		Assert.Equal("DefenseScene", Application.loadedLevelName);
		// The town stands: every building, the barrack's five swordsmen and the camp's hero.
		var units = (DefenseUManager)Static.instance.uManager;
		Assert.Equal(PItem.GetAll<PUniqueUnit>().Count, units.generator.tiles.Count);
		Assert.Equal(6, units.getUnitsByTeam(UnitTeam.Attackers).Count(u => u is Attacker));

		// Wave n comes in n boats of five and pays 50·n of gold, wood and stone in turn; what is
		// won grows by 5 a wave, and a rating of 0 has nothing to lose.
		UILabel[] rates = Field<UILabel[]>(GUIManager.instance, "tDefLootLabels");
		for(int wave = 1; wave <= 3; wave++)
		{
			Assert.Equal(new[] { wave, 3 }, units.generator.getWaves);
			Assert.Equal(new[] { 15 + 5 * wave + "", 50 * wave + "", "-0" }, rates.Take(3).Select(l => l.text));
			Press("GUIManager.StartCombat");
			Engine.Run(8f);
			var enemies = units.getUnitsByTeam(UnitTeam.Defenders);
			Assert.Equal(wave * (wave + 1) / 2, Object.FindObjectsOfType<BoatWave>().Length);
			Assert.Equal(5 * wave, Field<int>(units.generator, "waveSize"));
			Assert.All(enemies, e => Assert.NotNull(e.transform.parent.GetComponent<BoatWave>()));
			// The town's garrison and towers beat the wave.
			foreach(DamageDealer enemy in enemies)
				enemy.TakeDamage(enemy.HP);
			Engine.Run(0.5f);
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
}
