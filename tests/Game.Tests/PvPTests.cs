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

	[Fact]
	public void ThePvPHallFillsItsSlotsNearTheRatingLosesTerritoriesAndPaysTheirBonus()
	{
		StartGame();
		DataTransfer.serverUrl = "http://127.0.0.1:1";
		Host.Press("GUIManager.PortalPVP");
		Until(() => log.ToString().Contains("CheckVersion: "));
		Assert.False(GUIManager.inPVPMenu);

		StartServer();
		SaveAs("weak", "Weak", 730);
		SaveAs("strong", "Strong", 800);
		UntilPlayers(2);
		SaveAs("me", "Me", 1000);
		// The hall needs a castle of level 2 (upgraded as its window's upgrade does), then the shop
		// builds it.
		Production.UpgradeBuilding(Production.castle);
		Finish(Production.castle);
		Host.Press("GUIManager.ShowShopMenu");
		Host.Press("Category Army");
		Engine.Run(1f);
		BuildingCard card = Field<GUIItemList>(GUIManager.instance, "buildingCards").list.Cast<BuildingCard>().First(c => Field<UILabel>(c, "nameLabel").text == "127_name");
		Field<UIButton>(card, "button").gameObject.SendMessage("OnClick");
		Host.Press("GUIManager.ConfirmConstruction");
		Engine.Run(1.5f);
		PBuilding hall = PItem.GetAll<PBuilding>().Last();
		Assert.Equal(127, hall.id);
		Finish(hall);

		// Two raids won before: slots 0 and 1 are held territories.
		PPlayer.pvpEnemies = new PvpInfo[22];
		PPlayer.pvpEnemies[0] = new PvpInfo { name = "Under attack", elo = -256 };
		PPlayer.pvpEnemies[1] = new PvpInfo { name = "Under attack", elo = -256 };
		Host.Tap(Camera.main.WorldToScreenPoint(((CityBuilding)hall.unit).centerPosition));
		Field<UIButton>(GUIManager.instance, "portalPVPButton").gameObject.SendMessage("OnClick");
		Until(() => PPlayer.pvpEnemies.Count(e => e != null) == 5);
		// Each slot asks for an opponent that the player beats less often than the one before.
		Assert.Equal("-,-,Weak,Strong,Strong", Islands());

		// Not ready yet: collecting gives nothing.
		int gold = PPlayer.resources[ResourceType.Gold], gems = PPlayer.resources[ResourceType.Gem];
		Host.Press("GUIManager.collectPVPReward");
		Assert.Equal(gold, PPlayer.resources[ResourceType.Gold]);

		// Six hours later: the territories are kept until the defense tutorial is done, then the
		// last one is lost.
		foreach(int held in new[] { 2, 1 })
		{
			PPlayer.scenariosUnlock[Player.looseStamp] -= Player.deIslingTime;
			Host.Press("ScrollMenu.CloseButton");
			Host.Press("GUIManager.PortalPVP");
			// Reopened: the loss timer runs a period ahead again.
			Until(() => PPlayer.scenariosUnlock[Player.looseStamp] > Production.currentTimestamp + Player.deIslingTime / 2);
			Assert.Equal(held, PPlayer.pvpEnemies.Count(e => e != null && e.elo < 0));
			PPlayer.tutorialComplete[TutorialLines.defTutor] = true;
		}

		// The day's bonus for the territory in slot 0.
		PPlayer.scenariosUnlock[Player.landBonusStamp] = Production.currentTimestamp - 1;
		Engine.Run(1.5f);
		Host.Press("GUIManager.collectPVPReward");
		Assert.Equal(gold + 12, PPlayer.resources[ResourceType.Gold]);
		Assert.Equal(gems + 1, PPlayer.resources[ResourceType.Gem]);
	}

	/// <summary>Attacks the opponent of that PvP island and waits for the opponent's base.</summary>
	static PvPUManager Attack(int island)
	{
		Field<Transform>(GUIManager.instance, "pvpMapNode").GetComponentsInChildren<IslandIcon>(true)[island].gameObject.SendMessage("OnClick");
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
		Production.SetResource(ResourceType.Gold, 400);
		SaveAs("alpha", "Alpha", 100);
		SaveAs("beta", "Beta", 100);
		UntilPlayers(2);
		SaveAs("me", "Me", 100);
		Host.Press("GUIManager.PortalPVP");
		Until(() => PPlayer.pvpEnemies != null && PPlayer.pvpEnemies.Count(e => e != null) == 3);

		// Too little gold for the fee: the shortage is declined, and the player retreats home.
		Production.SetResource(ResourceType.Gold, 20);
		Attack(0);
		Host.Press("GUIManager.StartCombat");
		Host.Press("PopupGUI.Cancel");
		Assert.Equal(20, PPlayer.resources[ResourceType.Gold]);
		Host.Press("GUIManager.CancelCombat");
		Engine.Run(4f);
		Assert.Equal("NewCity", Application.loadedLevelName);

		Production.SetResource(ResourceType.Gold, 400);
		Host.Press("GUIManager.PortalPVP");
		Until(() => GUIManager.inPVPMenu);
		PvPUManager units = Attack(1);
		// The opponent's store holds 30% of their 400 gold for their one gold mine.
		var loot = units.units.OfType<LootableBuilding>().ToList();
		Assert.Equal(120, loot.Single(b => b.data.getID() == 150).amount);
		int looted = loot.Sum(b => b.amount);
		Host.Press("GUIManager.StartCombat");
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
		Host.Press("GUIManager.CombatFinalContinue");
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
	public void TheRatingTablePagesFromTheServerShowsThePlayersPlaceAndSpiesABase()
	{
		StartGame();
		DataTransfer.serverUrl = "http://127.0.0.1:1";
		Host.Tap(Camera.main.WorldToScreenPoint(((CityBuilding)Production.castle.unit).centerPosition));
		UIButton rating = Field<UIButton>(GUIManager.instance, "ratingButton");
		rating.gameObject.SendMessage("OnClick");
		Until(() => log.ToString().Contains("CheckVersion: "));
		Assert.False(GUIManager.inRatingMenu);

		StartServer();
		SaveAs("rival", "Rival", 2000);
		for(int i = 0; i < 55; i++)
			Post("player" + i, 1000 - i);
		UntilPlayers(56);
		SaveAs("me", "Me", 500);
		UntilPlayers(57);
		var rows = Field<GUIItemList>(GUIManager.instance, "ratingList");
		rating.gameObject.SendMessage("OnClick");
		Until(() => GUIManager.inRatingMenu && rows.activeCount == 50);
		Assert.StartsWith("1:Rival,2:player0,", Rows());
		Assert.EndsWith(",50:player48", Rows());
		Until(() => Field<UIButton>(ScrollMenu.instance, "nextButton").gameObject.activeSelf);

		// The player's own place is on the second page, marked, with nothing to spy on.
		Host.Press("GUIManager.RatingShowMe");
		Until(() => rows.activeCount == 7);
		Assert.Equal("51:player49,52:player50,53:player51,54:player52,55:player53,56:player54,57:Me", Rows());
		Assert.True(Field<GameObject>(rows.list[6], "meFold").activeSelf);
		Assert.False(Field<UIButton>(rows.list[6], "exploreButton").gameObject.activeSelf);

		// Back on the first page, the rival's base is looked at without a fee, and the way leads home.
		Host.Press("ScrollMenu.PrevButton");
		Until(() => rows.activeCount == 50);
		int gold = PPlayer.resources[ResourceType.Gold];
		Field<UIButton>(rows.list[0], "exploreButton").gameObject.SendMessage("OnClick");
		Engine.Run(4f);
		var units = (PvPUManager)Static.instance.uManager;
		Until(() => units.enemyProfile != null);
		Assert.Equal("Rival", PItem.GetAll<PPlayer>(units.enemyProfile)[0]._name);
		Assert.Equal(PItem.GetAll<PUniqueUnit>(units.enemyProfile).Count, units.getUnitsByTeam(UnitTeam.Defenders).Count(u => !(u is Attacker)));
		Assert.False(Field<UILabel>(GUIManager.instance, "attackLabel").transform.parent.gameObject.activeSelf);
		Assert.Equal("gui_explore_gohome", Field<UILabel>(GUIManager.instance, "cancelLabel").text);
		Host.Press("GUIManager.CancelCombat");
		Engine.Run(4f);
		Assert.Equal("NewCity", Application.loadedLevelName);
		Assert.Equal(gold, PPlayer.resources[ResourceType.Gold]);
	}
}
