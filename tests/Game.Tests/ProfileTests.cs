/*
 * Round-trips the player profile through DataLoader.SaveProfile and Restart. The checks cover unit
 * counts, a hero's bag, resources and a saved explore scenario, then the hero chosen in the
 * default profile, then a corrupt profile file.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class ProfileTests : Scene
{
	[Fact]
	public void AProfileMadeInTheGameIsReadBackEqual()
	{
		StartGame();
		PBarrack barrack = PItem.GetAll<PBarrack>()[0];
		barrack.units[0].amount = 9;
		PHero hero = PItem.GetAll<PHeroCamp>()[0].hero;
		hero.bag.packCrystal(new PArt { id = (int)ID.ArtShield, level = 2 });
		Production.SetResource(ResourceType.Gem, 42);
		PPlayer.savedScenarios["Explore_0_1"] = new PExploreScenario { seed = 7, playerPos = new Vector3(1f, 0f, 2f) };
		((PExploreScenario)PPlayer.savedScenarios["Explore_0_1"]).looted.Add(true);
		DataLoader.SaveProfile();

		Restart();
		Assert.Equal(9, PItem.GetAll<PBarrack>()[0].units[0].amount);
		PHero read = PItem.GetAll<PHeroCamp>()[0].hero;
		// The camp's hero and the first PHero are the same object, so after loading a hero is
		// shared by reference, not duplicated.
		Assert.Same(read, PItem.GetAll<PHero>()[0]);
		Assert.Contains(read.bag.art, a => a != null && a.id == (int)ID.ArtShield && a.level == 2);
		Assert.Equal(42, PPlayer.resources[ResourceType.Gem]);
		var scenario = (PExploreScenario)PPlayer.savedScenarios["Explore_0_1"];
		Assert.Equal(7, scenario.seed);
		Assert.Equal(new Vector3(1f, 0f, 2f), scenario.playerPos);
		Assert.Equal(new[] { true }, scenario.looted);
		// Every saved building gets a CityBuilding in the scene.
		Assert.Equal(PItem.GetAll<PBuilding>().Count, CityBuilding.buildingList.Count);

		// A hero camp with no hero starts as well.
		PItem.GetAll<PHeroCamp>()[0].hero = null;
		DataLoader.SaveProfile();
		Restart();
		Assert.Null(PItem.GetAll<PHeroCamp>()[0].hero);
		Assert.True(GUIManager.inTown);
	}

	[Fact]
	public void TheHeroPickedLeadsOnTheIslandsAfterARestart()
	{
		StartGame("DefaultProfile");
		// Picks the right-hand hero and types a name. Escape followed by a confirm quits the game,
		// which saves the profile for the restart.
		Press("GUIManager.PickRightHero");
		Press("GUIManager.Confirm");
		Engine.Run(1f);
		Host.Type("Ada");
		Engine.Run(1f);
		Input.PressKey(KeyCode.Escape);
		Engine.Step();
		Press("PopupGUI.Confirm");

		Restart();
		Press("Island 0 0");
		Engine.Run(4f);
		var island = (ExploreSManager)Static.instance.sManager;
		Assert.Same(island.enchantress, island.hero);
	}

	[Fact]
	public void AnUnreadableProfileStartsFromTheDefaultProfile()
	{
		Directory.CreateDirectory(Application.persistentDataPath);
		// Writes text that can't be parsed as a profile, so the game must fall back to the default
		// profile. It has 500 gold and 6 buildings.
		File.WriteAllText(Path.Combine(Application.persistentDataPath, "profile.dat"), "not a profile");
		StartGame();
		Assert.Equal(500, PPlayer.resources[ResourceType.Gold]);
		Assert.Equal(6, PItem.GetAll<PBuilding>().Count);
	}
}
