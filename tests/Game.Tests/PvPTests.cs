using System.Linq;
using UnityEngine;
using Xunit;

public class PvPTests : ServerScene
{
	static void Finish(PBuilding building)
	{
		building.upgradeTimestamp = Production.currentTimestamp - 1;
		Engine.Run(1.5f);
	}

	/// <summary>The names on the PvP map's islands, a dash for an empty one.</summary>
	static string Islands()
	{
		return string.Join(",", Field<Transform>(GUIManager.instance, "pvpMapNode").GetComponentsInChildren<IslandIcon>(true).Take(5)
			.Select(i => Field<GameObject>(i, "enemyFold").activeSelf ? Field<UILabel>(i, "enemyNameLabel").text : "-"));
	}

	/// <summary>Builds the PvP hall: it needs a castle of level 2 (upgraded as its window's upgrade
	/// does), then the shop builds it.</summary>
	static void BuildHall()
	{
		Production.UpgradeBuilding(Production.castle);
		Finish(Production.castle);
		Press("GUIManager.ShowShopMenu");
		Press("Category Army");
		Engine.Run(1f);
		BuildingCard card = Field<GUIItemList>(GUIManager.instance, "buildingCards").list.Cast<BuildingCard>().First(c => Field<UILabel>(c, "nameLabel").text == "127_name");
		Press(card, "button");
		Press("FloatingConstructionMenu.Confirm");
		Engine.Run(1.5f);
		Finish(PItem.GetAll<PBuilding>().Last());
	}

	/// <summary>Taps the PvP hall and presses its PvP button.</summary>
	static void OpenHall()
	{
		CityTests.Tap((CityBuilding)PItem.GetAll<PBuilding>().Find(b => b.id == 127).unit);
		Press("GUIManager.PortalPVP");
	}

	[Fact]
	public void ThePvPHallFillsItsSlotsNearTheRatingLosesTerritoriesAndPaysTheirBonus()
	{
		StartGame();
		BuildHall();
		DataTransfer.serverUrl = "http://127.0.0.1:1";
		OpenHall();
		Until(() => log.ToString().Contains("CheckVersion: "));
		Assert.False(GUIManager.inPVPMenu);

		StartServer();
		SaveAs("weak", "Weak", 730);
		SaveAs("strong", "Strong", 800);
		UntilPlayers(2);
		SaveAs("me", "Me", 1000);
		// Two raids won before: slots 0 and 1 are held territories.
		PPlayer.pvpEnemies = new PvpInfo[22];
		PPlayer.pvpEnemies[0] = new PvpInfo { name = "Under attack", elo = -256 };
		PPlayer.pvpEnemies[1] = new PvpInfo { name = "Under attack", elo = -256 };
		OpenHall();
		Until(() => PPlayer.pvpEnemies.Count(e => e != null) == 5);
		// Each slot asks for an opponent that the player beats less often than the one before.
		Assert.Equal("-,-,Weak,Strong,Strong", Islands());

		// Not ready yet: the collect button takes no press.
		int gold = PPlayer.resources[ResourceType.Gold], gems = PPlayer.resources[ResourceType.Gem];
		Assert.False(Host.Press("GUIManager.collectPVPReward"));

		// Six hours later: the territories are kept until the defense tutorial is done, then the
		// last one is lost.
		foreach(int held in new[] { 2, 1 })
		{
			PPlayer.scenariosUnlock[Player.looseStamp] -= Player.deIslingTime;
			Press("ScrollMenu.CloseButton");
			Assert.DoesNotContain("text GUIManager", Look());
			OpenHall();
			// Reopened: the loss timer runs a period ahead again.
			Until(() => PPlayer.scenariosUnlock[Player.looseStamp] > Production.currentTimestamp + Player.deIslingTime / 2);
			Assert.Equal(held, PPlayer.pvpEnemies.Count(e => e != null && e.elo < 0));
			PPlayer.tutorialComplete[TutorialLines.defTutor] = true;
		}

		// The day's bonus for the territory in slot 0.
		PPlayer.scenariosUnlock[Player.landBonusStamp] = Production.currentTimestamp - 1;
		Engine.Run(1.5f);
		Press("GUIManager.collectPVPReward");
		Assert.Equal(gold + 12, PPlayer.resources[ResourceType.Gold]);
		Assert.Equal(gems + 1, PPlayer.resources[ResourceType.Gem]);
		// Once: then nothing until the next day.
		Assert.False(Host.Press("GUIManager.collectPVPReward"));

		// Territories in slots 0, 1 and 2 pay a gem each.
		PPlayer.pvpEnemies[1] = new PvpInfo { name = "Under attack", elo = -256 };
		PPlayer.pvpEnemies[2] = new PvpInfo { name = "Under attack", elo = -256 };
		PPlayer.scenariosUnlock[Player.landBonusStamp] = Production.currentTimestamp - 1;
		Press("ScrollMenu.CloseButton");
		OpenHall();
		Engine.Run(1.5f);
		Press("GUIManager.collectPVPReward");
		Assert.Equal(gems + 1 + 3, PPlayer.resources[ResourceType.Gem]);
	}

	/// <summary>Attacks the opponent of that PvP island and waits for the opponent's base.</summary>
	static PvPUManager Attack(int island)
	{
		Press("PvP Island " + island);
		Engine.Run(4f);
		var units = (PvPUManager)Static.instance.uManager;
		Until(() => units.enemyProfile != null);
		Engine.Run(0.5f);
		return units;
	}

	[Fact]
	public void ARaidPaysItsFeeLootsTheOpponentsBaseAndBecomesATerritory()
	{
		StartGame();
		StartServer();
		BuildHall();
		Production.SetResource(ResourceType.Gold, 400);
		SaveAs("alpha", "Alpha", 100);
		SaveAs("beta", "Beta", 100);
		UntilPlayers(2);
		SaveAs("me", "Me", 100);
		OpenHall();
		Until(() => PPlayer.pvpEnemies != null && PPlayer.pvpEnemies.Count(e => e != null) == 3);

		// Too little gold for the fee: the shortage is declined, and the player retreats home.
		Production.SetResource(ResourceType.Gold, 20);
		Attack(0);
		Press("GUIManager.StartCombat");
		Press("PopupGUI.Cancel");
		Assert.Equal(20, PPlayer.resources[ResourceType.Gold]);
		Press("GUIManager.CancelCombat");
		Engine.Run(4f);
		Assert.Equal("NewCity", Application.loadedLevelName);

		Production.SetResource(ResourceType.Gold, 400);
		// The PvP toggle still reads open from before the raid, so the map is waited for by its island.
		OpenHall();
		Until(() => Look().Contains("button PvP Island 1"));
		PvPUManager units = Attack(1);
		// The highlight of the blocked ground takes only the cells that border open ground.
		bool[,] highlight = Field<bool[,]>(HighlightArea.instance, "highlight"), done = Field<bool[,]>(HighlightArea.instance, "done");
		for(int i = 0; i < done.GetLength(0); i++)
			for(int j = 0; j < done.GetLength(1); j++)
				Assert.False(done[i, j] && !highlight[i, j], "cell " + i + " " + j);
		// The castle that stands in the raid is its castle task's, not yet done.
		Assert.Equal("0/1", Field<UILabel>(Field<GUIItemList>(GUIManager.instance, "combatTasksItem").list[2], "progressLabel").text);
		// The opponent's store holds 30% of their 400 gold for their one gold mine.
		var loot = units.units.OfType<LootableBuilding>().ToList();
		Assert.Equal(120, loot.Single(b => b.data.getID() == 150).amount);
		int looted = loot.Sum(b => b.amount);
		Press("GUIManager.StartCombat");
		Assert.Equal(400 - 70, PPlayer.resources[ResourceType.Gold]);

		// The army destroys the base: its goals give three stars, the loot is paid, and the server
		// answers the new rating.
		foreach(DamageDealer enemy in units.getUnitsByTeam(UnitTeam.Defenders))
			enemy.TakeDamage(enemy.HP);
		Until(() => PPlayer.resources[ResourceType.RatingPvP] != 100);
		Assert.Equal(3, ((PvPSManager)Static.instance.sManager).stars);
		Assert.Equal(330 + looted, PPlayer.resources[ResourceType.Gold]);
		Assert.Equal(116, PPlayer.resources[ResourceType.RatingPvP]);
		Assert.Equal(1, PPlayer.pvpEnemies.Count(e => e != null && e.elo < 0));
		Press("GUIManager.CombatFinalContinue");
		Engine.Run(4f);
		Assert.Equal("NewCity", Application.loadedLevelName);
	}

	/// <summary>A profile that another player's game sends.</summary>
	static void Post(string udid, int elo)
	{
		var form = new System.Net.Http.FormUrlEncodedContent(new System.Collections.Generic.Dictionary<string, string>
		{
			{ "udid", udid }, { "name", udid }, { "avatar", "1" }, { "elo", elo.ToString() }, { "td", "0" }, { "profile", "" },
		});
		using(var client = new System.Net.Http.HttpClient())
			client.PostAsync(DataTransfer.serverUrl + "/profile", form).Result.EnsureSuccessStatusCode();
	}

	static string Rows()
	{
		var rows = Field<GUIItemList>(GUIManager.instance, "ratingList");
		return string.Join(",", rows.list.Take(rows.activeCount).Select(r => Field<UILabel>(r, "placeLabel").text + ":" + Field<UILabel>(r, "nameLabel").text));
	}

	[Fact]
	public void AServerThatNoLongerTakesThisVersionAsksForAnUpdateAndOpensNothing()
	{
		StartGame();
		StartServer(DataTransfer.version + 1);
		CityTests.Tap((CityBuilding)Production.castle.unit);
		Press("GUIManager.ShowRating");
		Until(() => Field<GameObject>(PopupGUI.instance, "resourceShortageGameObject").activeInHierarchy);
		Engine.Run(1f);
		Assert.Contains("text resourceShortageGameObject  \"gui_update_title\" \"gui_update_description\"", Look());
		Press("PopupGUI.Confirm");
		Engine.Run(1f);
		Assert.DoesNotContain("gui_update", Look());
		Assert.False(GUIManager.inRatingMenu);
	}

	[Fact]
	public void TheRatingTablePagesFromTheServerShowsThePlayersPlaceAndSpiesABase()
	{
		StartGame();
		DataTransfer.serverUrl = "http://127.0.0.1:1";
		CityTests.Tap((CityBuilding)Production.castle.unit);
		Press("GUIManager.ShowRating");
		Until(() => log.ToString().Contains("CheckVersion: "));
		Assert.False(GUIManager.inRatingMenu);
		Assert.DoesNotContain("gui_update", Look());

		StartServer();
		SaveAs("rival", "Rival", 2000);
		for(int i = 0; i < 55; i++)
			Post("player" + i, 1000 - i);
		UntilPlayers(56);
		SaveAs("me", "Me", 500);
		UntilPlayers(57);
		var rows = Field<GUIItemList>(GUIManager.instance, "ratingList");
		Press("GUIManager.ShowRating");
		Until(() => GUIManager.inRatingMenu && rows.activeCount == 50);
		Assert.StartsWith("1:Rival,2:player0,", Rows());
		Assert.EndsWith(",50:player48", Rows());
		Until(() => Field<UIButton>(ScrollMenu.instance, "nextButton").gameObject.activeSelf);

		// The player's own place is on the second page, marked, with nothing to spy on.
		Press("GUIManager.RatingShowMe");
		Until(() => rows.activeCount == 7);
		Assert.Equal("51:player49,52:player50,53:player51,54:player52,55:player53,56:player54,57:Me", Rows());
		Assert.True(Field<GameObject>(rows.list[6], "meFold").activeSelf);
		Assert.False(Field<UIButton>(rows.list[6], "exploreButton").gameObject.activeSelf);

		// Back on the first page, the rival's base is looked at without a fee, and the way leads home.
		Press("ScrollMenu.PrevButton");
		Until(() => rows.activeCount == 50);
		int gold = PPlayer.resources[ResourceType.Gold];
		Press(rows.list[0], "exploreButton");
		Engine.Run(4f);
		var units = (PvPUManager)Static.instance.uManager;
		Until(() => units.enemyProfile != null);
		Assert.Equal("Rival", PItem.GetAll<PPlayer>(units.enemyProfile)[0]._name);
		Assert.Equal(PItem.GetAll<PUniqueUnit>(units.enemyProfile).Count, units.getUnitsByTeam(UnitTeam.Defenders).Count(u => !(u is Attacker)));
		Assert.False(Field<UILabel>(GUIManager.instance, "attackLabel").transform.parent.gameObject.activeSelf);
		Assert.Equal("gui_explore_gohome", Field<UILabel>(GUIManager.instance, "cancelLabel").text);
		Press("GUIManager.CancelCombat");
		Engine.Run(4f);
		Assert.Equal("NewCity", Application.loadedLevelName);
		Assert.Equal(gold, PPlayer.resources[ResourceType.Gold]);
	}
}
