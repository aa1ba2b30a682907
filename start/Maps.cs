// The start's explore and battle scenes: what the scene files ExploreNextGen, ExploreCitadel,
// BattleNextGen, BattleLair, DefenseScene and PvPScene would hold, and the prefabs that the explore
// map places.
using System;
using System.Collections.Generic;
using UnityEngine;

public static partial class Host
{
	/// <summary>
	/// The explore map's own prefabs: the enemy camp, the altar and the bridge; its chests are the
	/// ones that the game data names.
	/// </summary>
	static void RegisterMapPrefabs()
	{
		Engine.RegisterPrefab("Enemy Camp", go =>
		{
			// Its box holds the defender's look, which stands in the active state.
			Tappable(go, 1.5f, 2f);
			MapEnemy enemy = go.AddComponent<MapEnemy>();
			enemy.levelName = "BattleNextGen";
			Wire(enemy);
			enemy.defeatedState.SetActive(false);
		});
		Engine.RegisterPrefab("Altar", go =>
		{
			States(go, "off", "on", "locked", "enable");
			Altar altar = go.AddComponent<Altar>();
			altar.coloredObjects = new[] { Child(go.transform, "Stone").AddComponent<SpriteRenderer>(), Child(go.transform, "Flame").AddComponent<SpriteRenderer>() };
			Wire(altar);
			TapTrigger(go, Vector3.zero, 1f);
		});
		Engine.RegisterPrefab("Bridge", go =>
		{
			// Pivot at the corner of the cell-wide gap; two blocks of 2 cross its middle along x.
			Bridge bridge = go.AddComponent<Bridge>();
			bridge.buildFor = ResourceType.Wood;
			bridge.resourceCount = 50;
			bridge.blocksToBuild = new BridgeBlock[2];
			for(int i = 0; i < 2; i++)
			{
				GameObject block = Child(go.transform, "Block " + i);
				block.transform.localPosition = new Vector3(i * 2f, 0f, 1f);
				block.layer = LayerMask.NameToLayer("ground");
				var box = block.AddComponent<BoxCollider>();
				box.size = new Vector3(2f, 0.2f, 2f);
				box.center = new Vector3(1f, -0.1f, 1f);
				bridge.blocksToBuild[i] = block.AddComponent<BridgeBlock>();
			}
			Wire(bridge);
			bridge.enterPoint.localPosition = new Vector3(-0.5f, 0f, 2f);
			TapTrigger(go, new Vector3(2f, 0f, 2f), 4f);
		});
	}

	/// <summary>
	/// A chest that the champion opens: its collect clip sends doLoot.
	/// </summary>
	static void Chest(GameObject go)
	{
		Tappable(go, 1f, 1f);
		States(go, "collect").runtimeAnimatorController.animationClips[0].events = new[] { new AnimationEvent { time = 0.3f, functionName = "doLoot" } };
		Wire(go.AddComponent<LootChest>());
	}

	/// <summary>
	/// A box on the Clickable layer standing on the object's pivot, where the camera's taps find it.
	/// </summary>
	static void Tappable(GameObject go, float width, float height)
	{
		go.layer = LayerMask.NameToLayer("Clickable");
		var box = go.AddComponent<BoxCollider>();
		box.size = new Vector3(width, height, width);
		box.center = new Vector3(0f, height * 0.5f, 0f);
	}

	/// <summary>
	/// A Trig child that passes its taps on to the owner and shows its bubble when the hero is near.
	/// </summary>
	static void TapTrigger(GameObject owner, Vector3 at, float size)
	{
		GameObject go = Child(owner.transform, "Trig");
		go.transform.localPosition = at;
		Tappable(go, size, 1f);
		Trig trig = go.AddComponent<Trig>();
		trig.listener = owner;
		trig.bubble = Child(go.transform, "Bubble");
	}

	/// <summary>
	/// An Animator whose states are clips of those names.
	/// </summary>
	static Animator States(GameObject go, params string[] names)
	{
		Animator animator = go.AddComponent<Animator>();
		animator.runtimeAnimatorController = new RuntimeAnimatorController { animationClips = Array.ConvertAll(names, n => new AnimationClip { name = n, length = 0.33f }) };
		return animator;
	}

	/// <summary>
	/// An instance of a registered prefab at that point, as a scene file holds one.
	/// </summary>
	static GameObject Put(string prefab, Vector3 at)
	{
		var go = (GameObject)UnityEngine.Object.Instantiate(Resources.Load(prefab));
		go.name = prefab;
		go.transform.position = at;
		return go;
	}

	/// <summary>
	/// An island generated from the game data, with the map's prefabs.
	/// </summary>
	static void BuildExplore()
	{
		MapManager map = Explore();
		map.enemyPrefab = ((GameObject)Resources.Load("Enemy Camp")).GetComponent<MapEnemy>();
		map.altarPrefab = ((GameObject)Resources.Load("Altar")).GetComponent<Altar>();
		map.bridgePrefab = ((GameObject)Resources.Load("Bridge")).GetComponent<Bridge>();
		map.keyChestPrefab = ((GameObject)Resources.Load("Chest")).GetComponent<LootChest>();
	}

	/// <summary>
	/// What every explore scene holds, in the water: the map and the border clouds under the
	/// manager, and the champion and enchantress at the start of its way.
	/// </summary>
	static MapManager Explore()
	{
		BuildStatic();
		Sea(200, "Water");
		ExploreSManager scene = new GameObject("Scene").AddComponent<ExploreSManager>();
		scene.NextSceneName = "NewCity";
		scene.mainHeroMarker = Child(scene.transform, "Main Hero Marker").transform;
		MapManager map = scene.map = Child(scene.transform, "Map").AddComponent<MapManager>();
		BorderClouds clouds = Child(scene.transform, "Border Clouds").AddComponent<BorderClouds>();
		foreach(string side in new[] { "top", "bottom", "left", "right" })
		{
			GameObject bank = Child(clouds.transform, side);
			bank.AddComponent<SpriteRenderer>();
			Set(clouds, side, bank);
		}
		(scene.champion = Put("Explore Hero 1", Vector3.zero).AddComponent<Hero>()).name = "Champion";
		(scene.enchantress = Put("Explore Hero 1", Vector3.right).AddComponent<Hero>()).name = "Enchantress";
		new GameObject("Units").AddComponent<ExploreUManager>();
		return map;
	}

	/// <summary>
	/// The first episode's last island, made by hand: three areas in a row along x, each next one
	/// across a road that its altar, in the area before, opens. A gold chest lies in the first, a
	/// camp and the dragon's lair in the second, and the island's treasure in the last.
	/// </summary>
	static void BuildCitadel()
	{
		MapManager map = Explore();
		map.handMade = true;
		map.roads = new MapManager.Road[2];
		for(int a = 0; a < 3; a++)
		{
			In(map, Put("Island Default 4", new Vector3(a * 5 - 2, 0f, -2f)));
			if(a < 2)
				map.roads[a] = new MapManager.Road { altar = In(map, Put("Altar", new Vector3(a * 5 - 1, 0f, 1f))).GetComponent<Altar>(),
					blocks = new[] { In(map, Put("Island Default 1", new Vector3(a * 5 + 2, 0f, -0.5f))) } };
		}
		In(map, Put("Enemy Camp", new Vector3(5.5f, 0f, -1f)));
		In(map, Put("Enemy Camp", new Vector3(6f, 0f, 1f))).GetComponent<MapEnemy>().levelName = "BattleLair";
		LootChest gold = In(map, Put("Chest", new Vector3(1f, 0f, -1.5f))).GetComponent<LootChest>();
		gold.dropType = Loot.LootType.coin;
		gold.dropCount = 50;
		LootChest treasure = In(map, Put("Chest", new Vector3(10f, 0f, 0f))).GetComponent<LootChest>();
		treasure.dropType = Loot.LootType.emerald;
		treasure.dropCount = 10;
		map.mainObjective = treasure;
	}

	static GameObject In(MapManager map, GameObject go)
	{
		go.transform.parent = map.transform;
		return go;
	}

	/// <summary>
	/// The first island, made by hand: one area with the hero and the enemy's camp, whose battle
	/// is the combat tutorial; beating it ends the island.
	/// </summary>
	static void BuildFirstIsland()
	{
		MapManager map = Explore();
		map.handMade = true;
		map.roads = new MapManager.Road[0];
		In(map, Put("Island Default 4", new Vector3(-2f, 0f, -2f)));
		MapEnemy camp = In(map, Put("Enemy Camp", new Vector3(1.5f, 0f, 1f))).GetComponent<MapEnemy>();
		camp.levelName = "BattleTutorial";
		map.mainObjective = camp;
	}

	/// <summary>
	/// The combat tutorial: a castle, an orc before it and a goblin behind it, and the scenario
	/// of two dialogs, a focus on the orc once it is half beaten, the goblin's walk, a highlight on
	/// the hero's button, then the city's and the defense's tutorial lines as side scripts. The
	/// scenario's end wins the battle, and the defense line, once it is over, goes on in
	/// DefenseScene.
	/// </summary>
	static void BuildTutorialBattle()
	{
		Battle<BattleSManager, BattleUManager>();
		Field(4);
		Enemy<BattleBuilding>("Castle 1", 56, new Vector3(-2f, 0f, 2f));
		Attacker orc = Enemy<Attacker>("Orc 1", 3, new Vector3(1.5f, 0f, 0.5f));
		// The goblin keeps to its corner behind the castle until it is told to walk.
		Attacker goblin = Enemy<Attacker>("GoblinMelee 1", 1, new Vector3(-3.5f, 0f, 3.5f));
		goblin.searchRadius = 1f;
		GameObject place = new GameObject("Place");
		place.transform.position = goblin.transform.position + new Vector3(0f, 0f, -2f);
		SceneScenario city = Scenario("city", new SceneTalk { id = 0, leftFace = SceneTalk.TalkerFace.enchantress, tail = DialogTail.left });
		// The defense line speaks once the battle is won.
		SceneScenario defense = Scenario("def", new SceneTalk { id = 0, leftFace = SceneTalk.TalkerFace.champion, tail = DialogTail.left, triggers = On(TriggerType.timeSkip, null, 1f) });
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
			new SceneAction { id = 6, actor = defense.gameObject, action = CinematicAction.oldScene, waitForIt = false });
		main.endScene = true;
		// A scenario of the gold line hands its end to the side scripts that it does not wait for.
		main.ttrLine = TutorialLines.buildGold;
	}

	/// <summary>A step's one trigger; a button trigger is the hero's button.</summary>
	static List<ScenarioTrigger> On(TriggerType type, GameObject target = null, float value = 0f)
	{
		return new List<ScenarioTrigger> { new ScenarioTrigger { type = type, target = target, trigValue = value, button = GUIManager.TutorialButton.Hero } };
	}

	/// <summary>A scenario with its steps in order, as a scene file holds one.</summary>
	public static SceneScenario Scenario(string prefix, params SceneBasic[] steps)
	{
		SceneScenario scenario = new GameObject(prefix).AddComponent<SceneScenario>();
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

	/// <summary>
	/// What every battle scene holds: its managers, the water that boats land on, the highlight of
	/// that water, and the spawner on a camera that sees the field as the game's camera does when
	/// the scene opens.
	/// </summary>
	static U Battle<S, U>() where S : BattleSManager where U : BattleUManager
	{
		BuildStatic();
		Sea(64, "Water");
		S scene = new GameObject("Scene").AddComponent<S>();
		U units = new GameObject("Units").AddComponent<U>();
		GameObject area = new GameObject("Highlight Area");
		area.AddComponent<MeshFilter>();
		area.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Particles/Additive"));
		area.AddComponent<MeshCollider>();
		area.AddComponent<HighlightArea>();
		GameObject view = new GameObject("Spawn Camera");
		view.transform.rotation = Quaternion.Euler(30f, 45f, 0f);
		view.transform.position = view.transform.forward * -50f;
		Camera camera = view.AddComponent<Camera>();
		camera.orthographicSize = Mathf.Lerp(GameCamera.minSize, GameCamera.maxSize, 0.5f);
		camera.cullingMask = ~(1 << LayerMask.NameToLayer("UI"));
		scene.spawner = view.AddComponent<Spawner>();
		return units;
	}

	/// <summary>
	/// The enemy's camp on four tiles: a castle and a gold store at its back, goblins, an orc and a
	/// shaman before them, and a palisade closing off the island's south-eastern corner, where a
	/// tower and a goblin stand. Each restores its data from its serialized ID.
	/// </summary>
	static void BuildBattle()
	{
		Battle<BattleSManager, BattleUManager>();
		Field(4);
		Enemy<BattleBuilding>("Castle 1", 56, new Vector3(-2f, 0f, 2f));
		LootableBuilding store = Enemy<LootableBuilding>("Gold Store 1", 150, new Vector3(-2f, 0f, -2f));
		store.resourceType = ResourceType.Gold;
		store.amount = 100;
		for(int i = 0; i < 4; i++)
			Enemy<Wall>("Wall 1", 80, new Vector3(i + 0.5f, 0f, -2f));
		for(int i = 2; i < 4; i++)
			Enemy<Wall>("Wall 1", 80, new Vector3(-0.5f, 0f, -i - 0.5f));
		Enemy<Tower>("Tower 1", 190, new Vector3(0.75f, 0f, -3.25f));
		Enemy<Attacker>("GoblinMelee 1", 1, new Vector3(1.5f, 0f, 1.5f));
		Enemy<Attacker>("GoblinMelee 1", 1, new Vector3(3f, 0f, -3f));
		Enemy<Archer>("GoblinRanged 1", 2, new Vector3(-0.5f, 0f, 0.5f));
		Enemy<Attacker>("Orc 1", 3, new Vector3(2.5f, 0f, 0.5f));
		Enemy<Archer>("Shaman 1", 97, new Vector3(0.5f, 0f, 0f));
	}

	/// <summary>
	/// The island of a battle: four tiles of size cells around the middle.
	/// </summary>
	static void Field(int size)
	{
		for(int i = 0; i < 4; i++)
			Put("Island Default " + size, new Vector3(i % 2 * size - size, 0f, i / 2 * size - size));
	}

	/// <summary>
	/// The dragon's lair, which the hand-made island's enemy names: the dragon flies to its next
	/// perch at 70% and 35% of its health (and once more as it falls); a shaman summons a troll or
	/// an orc every 6 seconds while it lives and the army is on the field, and keeps the troll at
	/// the landing whole, with a word to the player, whenever the troll's health falls to half.
	/// </summary>
	static void BuildLair()
	{
		Battle<BattleSManager, BattleUManager>();
		Field(4);
		Dragon dragon = Enemy<Dragon>("Dragon 1", 180, new Vector3(-2.5f, 0f, 2.5f));
		dragon.myDragon = dragon.transform.GetChild(0);
		dragon.nextMove = 70f;
		dragon.wayPoints = new List<Transform>();
		foreach(Vector3 perch in new[] { new Vector3(-3f, 0f, -3f), new Vector3(-3f, 0f, 0f), new Vector3(-1f, 0f, 3f) })
		{
			Transform point = Child(null, "Perch").transform;
			point.position = perch;
			dragon.wayPoints.Add(point);
		}

		// The summoner's look has a cast state, whose event brings the summoned unit.
		Archer shaman = Enemy<Archer>("Shaman 1", 97, new Vector3(-2f, 0f, -2f));
		Animator look = shaman.GetComponent<Animator>();
		var clips = new List<AnimationClip>(look.runtimeAnimatorController.animationClips);
		clips.Add(new AnimationClip { name = "cast", length = 0.5f, events = new[] { new AnimationEvent { time = 0.4f, functionName = "doCast" } } });
		look.runtimeAnimatorController = new RuntimeAnimatorController { animationClips = clips.ToArray() };
		MobSpawner spawner = shaman.gameObject.AddComponent<MobSpawner>();
		spawner.spawnCaster = shaman;
		spawner.casterAnimation = shaman.gameObject.AddComponent<CinematicAnim>();
		spawner.spawnInterval = 6f;
		spawner.unitsToSpawn = new[] { ID.Troll, ID.Orc };
		spawner.spawnParticlesPrefab = Put("Summon Particles", new Vector3(-1f, 0f, -2.5f));
		spawner.spawnParticlesPrefab.SetActive(false);

		// The troll keeps its post until the army comes near.
		Attacker troll = Enemy<Attacker>("Troll 1", 4, new Vector3(2f, 0f, 1f));
		troll.searchRadius = 2.5f;
		HealerProtection protection = troll.gameObject.AddComponent<HealerProtection>();
		protection.HPPercent = 50f;
		protection.healer = shaman.gameObject;
		protection.healParticlesPrefab = (GameObject)Resources.Load("Heal Particles");
		protection.hint = new SceneTalk { triggers = new List<ScenarioTrigger>(), subFinal = true, leftFace = SceneTalk.TalkerFace.shaman, rightFace = SceneTalk.TalkerFace.troll };
		// The scene's scenario, which has no steps: the hint speaks under its dialog prefix.
		new GameObject("Scenario").AddComponent<SceneScenario>().dialogPrefix = "lair";
	}

	/// <summary>
	/// A defender placed in the scene with its script and the data ID that it restores.
	/// </summary>
	static T Enemy<T>(string prefab, int id, Vector3 at) where T : DamageDealer
	{
		T unit = Put(prefab, at).AddComponent<T>();
		unit.team = UnitTeam.Defenders;
		Set(unit, "sID", id);
		return unit;
	}

	/// <summary>
	/// Tower defense: the player's town, which the unit manager spawns, in the water that the
	/// waves' boats cross.
	/// </summary>
	static void BuildDefense()
	{
		Battle<BattleSManager, DefenseUManager>().gameObject.AddComponent<WaveGenerator>();
	}

	/// <summary>
	/// A raid: the opponent's base comes from the game's server.
	/// </summary>
	static void BuildPvP()
	{
		Battle<PvPSManager, PvPUManager>();
	}
}
