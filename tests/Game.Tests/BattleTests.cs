using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The battle jobs in BattleNextGen, entered as an island's enemy opens it.
/// </summary>
public class BattleTests : Scene
{
	BattleUManager units;
	PBarrack barrack;
	MapEnemy camp;

	/// <summary>
	/// Sails to an island, with two stacks in the barrack (and a mage tower with those spells),
	/// and taps its first enemy's camp.
	/// </summary>
	void Enter(int swordmen = 10, params int[] spells)
	{
		StartGame();
		if(spells.Length > 0)
			new PMageTower { id = 34, level = 3, availableSpells = spells };
		barrack = Army(swordmen);
		camp = ExploreTests.Sail(3).map.battles[0];
		Attack();
	}

	void Attack()
	{
		ExploreTests.Tap(camp.transform.position + Vector3.up);
		Engine.Run(4f);
		Assert.IsType<BattleSManager>(Static.instance.sManager);
		units = (BattleUManager)Static.instance.uManager;
	}

	/// <summary>The barrack's swordmen and four crossbowmen at level 2.</summary>
	internal static PBarrack Army(int swordmen)
	{
		PBarrack barrack = PItem.GetAll<PBarrack>()[0];
		barrack.units[0].amount = swordmen;
		barrack.units.Add(new PUnitStack { id = 31, level = 2, amount = 4 });
		return barrack;
	}

	/// <summary>The attack button, then the barrack's boat and the hero's, each on the water.</summary>
	internal static void Deploy()
	{
		Press("GUIManager.StartCombat");
		Icon("combatIcons", 0);
		Tap(new Vector3(7f, 0f, 0f));
		Icon("heroIcons", 0);
		Tap(new Vector3(0f, 0f, 7f));
	}

	/// <summary>Presses the combat icon of that list and index.</summary>
	static void Icon(string list, int i)
	{
		var icon = Field<GUIItemList>(GUIManager.instance, list)[i];
		Press(icon, "button");
	}

	static void Tap(Vector3 point)
	{
		ExploreTests.Tap(point);
	}

	/// <summary>Runs frames until the condition holds, going on from each dialog the fight stops for.</summary>
	static void Until(System.Func<bool> condition, float seconds = 30f)
	{
		for(float t = 0f; t < seconds && !condition(); t += Time.deltaTime)
		{
			if(GUIManager.inDialog)
				Press("GUIManager.DialogClick");
			Engine.Step();
		}
		Assert.True(condition());
	}

	static string Messages()
	{
		return string.Join(",", Field<UILabel[]>(TextGUI.instance, "labels").Select(l => l.text));
	}

	static bool Shown(string fold)
	{
		return Field<GameObject>(GUIManager.instance, fold).activeInHierarchy;
	}

	[Fact]
	public void TheArmyLandsByBoatOnTheWaterAndGoesAshore()
	{
		Enter(12);
		PItem.GetAll<PHeroCamp>()[0].hero.bag.art = new[] { new PArt { id = 60, level = 1 } };
		Press("GUIManager.StartCombat");
		Icon("combatIcons", 0);
		// Boats need water: a tap on the island is refused.
		Tap(new Vector3(0f, 0f, 0f));
		Assert.Contains("gui_warning_wrongplace", Messages());
		Assert.Empty(Object.FindObjectsOfType<Boat>());
		Tap(new Vector3(7f, 0f, 0f));
		Engine.Run(10f);
		Icon("heroIcons", 0);
		Tap(new Vector3(0f, 0f, 7f));
		Engine.Run(3f);
		Assert.Equal(2, Object.FindObjectsOfType<Boat>().Length);
		var army = units.units.OfType<Attacker>().Where(a => a.team == UnitTeam.Attackers).ToList();
		// Each stack's units at its level, on the field or fallen, those that fell while their
		// boat still landed the rest too.
		Assert.Equal(12, army.Count(a => a.pData == barrack.units[0] && a.level == 1) + units.victims.GetValueOrDefault(30));
		Assert.Equal(4, army.Count(a => a.pData == barrack.units[1] && a.level == 2) + units.victims.GetValueOrDefault(31));
		Attacker hero = army.Single(a => a.pData is PHero);
		Assert.Equal(4, hero.mod[DamageDealer.MOD_DMG]);
		Assert.True(((CombatIconBarrack)Field<GUIItemList>(GUIManager.instance, "combatIcons")[0]).done);
		Engine.Run(3f);
		// The melee units go ashore; archers may shoot from the boat.
		Assert.All(army.Where(a => a && !(a is Archer)), a => Assert.True(Mathf.Abs(a.transform.position.x) < 4.5f, a.transform.position + " " + a.HP));
	}

	[Fact]
	public void TheArcherHerosArrowsCarryHerArtsDamage()
	{
		Enter();
		PHero hero = PItem.GetAll<PHeroCamp>()[0].hero;
		hero.id = 85;
		hero.bag.art = new[] { new PArt { id = 60, level = 1 } };
		Deploy();
		Transform projectiles = PoolManager.Pools["Projectiles"].transform;
		Bullet arrow = null;
		Until(() => (arrow = projectiles.GetComponentsInChildren<Bullet>().FirstOrDefault(b => Field<Unit>(b, "from") && Field<Unit>(b, "from").pData == hero)) != null);
		// Her level's 15 and the boots' 4.
		Assert.Equal(19, Field<int>(arrow, "damage"));
	}

	[Fact]
	public void TheArmyBeatsTheCampItsBuildingsFallAndItsLootManaAndExperienceArePaid()
	{
		Enter();
		int gold = PPlayer.resources[ResourceType.Gold];
		PHero hero = PItem.GetAll<PHeroCamp>()[0].hero;
		Deploy();
		Engine.Run(10f);
		Transform projectiles = PoolManager.Pools["Projectiles"].transform, combat = PoolManager.Pools["Combat"].transform;
		Assert.Contains(projectiles.Cast<Transform>(), t => t.name == "Arrow");
		Assert.Contains(projectiles.Cast<Transform>(), t => t.name == "Magic Bolt");
		Assert.Contains(units.GetEnemies(UnitTeam.Defenders), a => a.HP < a.data.maxHP[a.idx] + a.mod[DamageDealer.MOD_HP]);
		Engine.Run(40f);
		Assert.Empty(units.GetEnemies(UnitTeam.Attackers));
		Assert.Contains(combat.Cast<Transform>(), t => t.name == "Ruins 3");
		Assert.Contains(combat.Cast<Transform>(), t => t.name == "Ruins 2");
		// The store's 100 gold is paid as it is damaged, never more, the last piece with its fall.
		Assert.Equal(100, units.resourcesLoot[ResourceType.Gold]);
		Assert.Equal(gold + units.resourcesLoot[ResourceType.Gold], PPlayer.resources[ResourceType.Gold]);
		// Each building gives 3 mana and each soldier 1, walls nothing; the last kill ends the
		// battle instead.
		Assert.InRange(units.mana, 10, 11);
		Assert.True(hero.curExp > 0);
		Assert.Equal(10 - units.victims.GetValueOrDefault(30), barrack.units[0].amount);
		Assert.True(Shown("combatFinalVictoryFold"));
	}

	[Fact]
	public void ASpellCostsManaMoreForEachCastAndHealsTheArmy()
	{
		Enter(10, 21, 24, 0);
		Deploy();
		// Heal is cast on the ground, not on the water, and not before there is mana for it.
		Icon("spellIcons", 0);
		Tap(new Vector3(7f, 0f, -7f));
		Assert.Contains("gui_warning_wrongplace", Messages());
		Tap(new Vector3(3f, 0f, 0f));
		Assert.Contains("gui_warning_nomana", Messages());
		for(int i = 0; i < 60 && units.mana < 5; i++)
			Engine.Run(0.25f);
		int mana = units.mana;
		Attacker hurt = units.GetEnemies(UnitTeam.Defenders).OfType<Attacker>().OrderBy(a => a.HP - a.data.maxHP[a.idx]).First();
		int hp = hurt.HP;
		Tap(hurt.transform.position);
		Assert.Equal(mana - 5, units.mana);
		Engine.Step();
		Assert.True(hurt.HP > hp, hp + " " + hurt.HP);
		var icons = Field<GUIItemList>(GUIManager.instance, "spellIcons");
		Assert.Equal("7", Field<UILabel>(icons[0], "label").text);

		// The bridge spell is laid on the water, which its icon highlights; its mana is still short.
		Icon("spellIcons", 1);
		Assert.True(HighlightArea.instance.gameObject.activeSelf);
		Assert.Equal("5", Field<UILabel>(icons[1], "label").text);
		Tap(new Vector3(7f, 0f, -7f));
		Assert.Equal(mana - 5, units.mana);
		Assert.Empty(Object.FindObjectsOfType<Boat>().Where(b => b.size < 2f));
	}

	[Fact]
	public void ABattleIsLostWhenTimeRunsOutAndCanBeLeftOrInterrupted()
	{
		Enter(3);
		Deploy();
		Engine.Run(5f);
		// The timer runs out: defeat, and the island's camp stays.
		BattleSManager.combatTimeLeft = 0.1f;
		Engine.Run(1f);
		Assert.True(Shown("combatFinalDefeatedFold"));
		Assert.False(Shown("combatFinalVictoryFold"));
		Assert.Equal(units.victims.Count, Field<GUIItemList>(GUIManager.instance, "cUnitIcons").intendedAmount);
		Assert.Equal(3 - units.victims.GetValueOrDefault(30), barrack.units[0].amount);
		Press("GUIManager.CombatFinalContinue");
		Engine.Run(4f);
		var island = Assert.IsType<ExploreSManager>(Static.instance.sManager);
		Assert.False(island.map.battles[0].isLooted);

		// Retreat before the attack, back to the island; then an interrupted attack is lost.
		camp = island.map.battles[0];
		Attack();
		Press("GUIManager.CancelCombat");
		Engine.Run(4f);
		camp = Assert.IsType<ExploreSManager>(Static.instance.sManager).map.battles[0];
		Attack();
		Press("GUIManager.StartCombat");
		Press("GUIManager.InterruptCombat");
		Assert.True(Shown("combatFinalDefeatedFold"));
		Assert.Equal(-1, Static.instance.Player.lastBattleID);

		// The barrack's icon, unused then, is out of sight until the next attack starts.
		Press("GUIManager.CombatFinalContinue");
		Engine.Run(4f);
		camp = Assert.IsType<ExploreSManager>(Static.instance.sManager).map.battles[0];
		Attack();
		Assert.False(Host.Press("CombatIconBarrack 0 button"));
		Assert.DoesNotContain("\"Mana ", Look());
		Press("GUIManager.StartCombat");
		Assert.Contains("\"Mana 0\"", Look());
	}

	[Fact]
	public void AnArmyLostInBattleLeavesNoneToSailWith()
	{
		Enter(3);
		barrack.units[1].amount = 0;
		Press("GUIManager.StartCombat");
		Icon("combatIcons", 0);
		Tap(new Vector3(7f, 0f, 0f));
		// Every unit falls; the barrack keeps its stack, of none.
		Until(() => barrack.units[0].amount == 0, 60f);
		Press("GUIManager.CombatFinalContinue");
		Engine.Run(4f);
		// The battle's final screen is closed on the island and at home, and no map opens.
		Assert.False(GUIManager.inCombatFinal);
		Assert.False(GUIManager.inMap);
		Press("GUIManager.OnGoHomeButton");
		Engine.Run(4f);
		Assert.Equal("NewCity", Application.loadedLevelName);
		Assert.False(GUIManager.inMap);
		Press("GUIManager.PortalButton");
		Press("GUIManager.BuildingInteract");
		ExploreTests.Click(ExploreTests.Island(0, 1));
		Engine.Run(4f);
		Assert.Equal("NewCity", Application.loadedLevelName);
		Assert.Contains("gui_warning_noarmy", Messages());
	}

	[Fact]
	public void TheEnemysLevelFollowsTheEpisodeReached()
	{
		StartGame();
		// The first episode is done: the second episode's first island, unlocked for its tokens.
		PPlayer.episodeProgress[0] = 3;
		Press("GUIManager.PortalButton");
		Press("GUIManager.BuildingInteract");
		ExploreTests.Click(ExploreTests.Island(1, 0));
		Assert.Equal(2, PPlayer.resources[ResourceType.Token]);
		PPlayer.savedScenarios["Explore_1_0"] = new PExploreScenario { seed = 3 };
		ExploreTests.Click(ExploreTests.Island(1, 0));
		Engine.Run(4f);
		Assert.Equal(1, ExploreSManager.currentEpisode);
		camp = ((ExploreSManager)Static.instance.sManager).map.battles[0];
		Attack();
		var defenders = ((BattleUManager)Static.instance.uManager).GetEnemies(UnitTeam.Attackers);
		// The soldiers follow the episode; the lootable store keeps its own level.
		Assert.All(defenders, d => Assert.Equal(d.data.group == UnitGroup.Soldier ? 2 : 1, d.level));
		Assert.Equal(60, defenders.First(d => d.data.ID == 1).HP);
		Assert.Equal(4000, defenders.First(d => d.data.ID == 56).HP);
	}

	[Fact]
	public void TheTowerShootsTheArmyWhichBreaksThroughThePalisadeThatTheDefendersJump()
	{
		Enter();
		// Swordmen only: none of them shoots over the palisade.
		barrack.units[1].amount = 0;
		Tower tower = units.units.OfType<Tower>().Single();
		List<Wall> walls = units.units.OfType<Wall>().ToList();
		Attacker goblin = units.GetEnemies(UnitTeam.Attackers).OfType<Attacker>().Single(a => a.transform.position.z < -2f);
		Deploy();
		// The goblin behind the palisade goes for the army over its own wall, which stands.
		float height = 0f;
		Until(() => (height = Mathf.Max(height, goblin.transform.position.y)) > 0f && goblin.transform.position.z > -1.45f);
		Assert.True(height > 1f, height.ToString());
		Assert.All(walls, w => Assert.True(w && w.HP == 200));
		// The army's way to what the palisade holds leads through a wall, which it attacks; the
		// tower shoots those who come near.
		Until(() => units.units.OfType<Attacker>().Any(a => a.team == UnitTeam.Attackers && a.target is Wall), 90f);
		Until(() => walls.Any(w => w.HP < 200));
		Transform projectiles = PoolManager.Pools["Projectiles"].transform;
		Until(() => projectiles.Cast<Transform>().Any(t => t.gameObject.activeSelf && Field<Unit>(t.GetComponent<Bullet>(), "from") == tower));
		Assert.Equal(UnitTeam.Attackers, tower.target.team);
	}

	[Fact]
	public void TheLairsDragonFliesAtItsThresholdsAndItsShamanSummonsAndKeepsTheTrollWhole()
	{
		StartGame();
		barrack = Army(10);
		camp = ExploreTests.Citadel().map.battles[1];
		Attack();
		Assert.Equal("BattleLair", Application.loadedLevelName);
		Dragon dragon = units.units.OfType<Dragon>().Single();
		Attacker troll = units.units.OfType<Attacker>().Single(a => a.data.ID == 4);
		Vector3 perch = dragon.wayPoints[0].position;
		var born = new List<Attacker>();
		Object.FindObjectsOfType<MobSpawner>().Single().onNewSpawn += u => born.Add((Attacker)u);
		// With no army on the field the shaman summons nothing.
		Engine.Run(7f);
		Assert.Empty(born);

		// The hero lands by the dragon: at 70% of its health it rises and flies to its first perch.
		Press("GUIManager.StartCombat");
		Icon("heroIcons", 0);
		Tap(new Vector3(0f, 0f, 7f));
		Until(() => dragon.onTheMove);
		Assert.True(dragon.HP <= 210 && dragon.wayPoints.Count == 2, dragon.HP.ToString());
		Until(() => !dragon.onTheMove);
		Assert.True((dragon.transform.position - perch).magnitude < 0.1f);
		// A troll for 5 stone or an orc for 10 gold comes out of the shaman's circle.
		Until(() => born.Count > 0);
		Assert.All(born, a => Assert.True(a.data.ID == 4 ? a.resourceType == ResourceType.Stone && a.amount == 5
			: a.data.ID == 3 && a.resourceType == ResourceType.Gold && a.amount == 10));

		// The barrack's army falls on the troll at the landing: at half its health the shaman makes
		// it whole, and says so while the fight stands.
		Icon("combatIcons", 0);
		Tap(new Vector3(7f, 0f, 0f));
		Until(() => GUIManager.inDialog);
		Assert.Equal(troll.data.maxHP[troll.idx], troll.HP);
		Assert.All(units.units.OfType<Attacker>(), a => Assert.False(a.enabled));
	}
}
