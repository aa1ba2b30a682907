// The start's prefabs of the things that the game data and code name: units, buildings, islands,
// explore chests and decor, bullets, effects and the pools. Art is blank; colliders, layers and
// animation clips are what the game's code reads.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine;

public static partial class Host
{
	/// <summary>
	/// The prefabs that the items of the game data name, each made as its kind of item needs.
	/// </summary>
	static void RegisterUnitPrefabs()
	{
		var asset = (TextAsset)Resources.Load(DataLoader.gameDataFile);
		using(JsonDocument doc = JsonDocument.Parse(asset.text))
		{
			// The buildings that explore loot names are chests.
			var chests = doc.RootElement.EnumerateArray().Where(i => i.GetProperty("class").GetString() == "GenLootData")
				.Select(i => i.GetProperty("building").GetInt32()).ToList();
			foreach(JsonElement item in doc.RootElement.EnumerateArray())
			{
				string kind = item.GetProperty("class").GetString();
				JsonElement names;
				if(!item.TryGetProperty("prefab", out names))
					continue;
				var prefabs = new List<string>();
				if(names.ValueKind == JsonValueKind.Array)
				{
					foreach(JsonElement n in names.EnumerateArray())
						prefabs.Add(n.GetString());
				}
				else
				{
					prefabs.Add(names.GetString());
				}
				foreach(string name in prefabs)
				{
					if(kind == "IslandData")
						Island(name, item.GetProperty("size").GetInt32());
					else if(chests.Contains(item.GetProperty("ID").GetInt32()))
						Engine.RegisterPrefab(name, Chest);
					else if(kind == "GenDecorData")
						Engine.RegisterPrefab(name, go => go.AddComponent<SpriteRenderer>());
					else if(kind.EndsWith("BuildingData") || kind == "WallData" || kind == "TowerData")
						Building(name, item.GetProperty("islandSize").GetInt32(), kind == "WallData", kind == "TowerData");
					else if(kind == "MeleeData" || kind == "RangerData")
						UnitPrefab(name);
					else if(kind == "PrefabData")
						Engine.RegisterPrefab(name, go => Effect(go, name));
				}
			}
		}
		Engine.RegisterPrefab("Arrow", go => { go.AddComponent<SpriteRenderer>(); go.AddComponent<Arrow>(); });
		Engine.RegisterPrefab("Magic Bolt", go => { go.AddComponent<SpriteRenderer>(); go.AddComponent<Bullet>(); });
		Engine.RegisterPrefab("Fireball Bullet", go => go.AddComponent<FireBall>());
		Engine.RegisterPrefab("Heal Bullet", go => go.AddComponent<Heal>());
		Engine.RegisterPrefab("Quake Bullet", go => go.AddComponent<Quake>());
		Engine.RegisterPrefab("Dragon 1", Dragon);
	}

	/// <summary>
	/// A tile of size cells with its pivot at a corner, on the ground layer.
	/// </summary>
	static void Island(string name, int size)
	{
		Engine.RegisterPrefab(name, go =>
		{
			go.layer = LayerMask.NameToLayer("ground");
			var box = go.AddComponent<BoxCollider>();
			box.size = new Vector3(size, 0.2f, size);
			box.center = new Vector3(size * 0.5f, -0.1f, size * 0.5f);
			go.AddComponent<SpriteRenderer>();
		});
	}

	/// <summary>
	/// A building on an island of size cells, its pivot in the island's middle, where the battle
	/// code centres the building's footprint; tapped through its collider on the Clickable layer,
	/// with a flag and a store's goods as the code looks them up; a wall's sprite is its first
	/// child, whose sprite the wall's joints choose; a tower has its watchman on top, who looks
	/// like a crossbowman or a goblin archer as the tower's side is.
	/// </summary>
	static void Building(string name, int size, bool wall = false, bool watched = false)
	{
		Engine.RegisterPrefab(name, go =>
		{
			go.layer = LayerMask.NameToLayer("Clickable");
			// A flat box over the island, so that a tap takes the building whose ground it is on.
			var box = go.AddComponent<BoxCollider>();
			box.size = new Vector3(size, 0.5f, size);
			box.center = new Vector3(0f, 0.25f, 0f);
			go.transform.position = new Vector3(size * 0.5f, 0f, size * 0.5f);
			if(wall)
				Child(go.transform, "Sprite").AddComponent<SpriteRenderer>();
			else
				go.AddComponent<SpriteRenderer>();
			go.AddComponent<UnitComponent>().sprites = new[] { Blank(name + " empty"), Blank(name + " some"), Blank(name + " half"), Blank(name + " full") };
			Child(go.transform, "Flag").AddComponent<SpriteRenderer>();
			Child(go.transform, "good").AddComponent<SpriteRenderer>();
			Animation anim = go.AddComponent<Animation>();
			anim.clips = new[] { new AnimationClip { name = "Selection", length = 0.5f } };
			if(!watched)
				return;
			GameObject man = Child(go.transform, "Watchman");
			man.transform.localPosition = new Vector3(0f, 1.5f, 0f);
			man.AddComponent<SpriteRenderer>();
			man.AddComponent<Animator>();
			TowerMan watch = man.AddComponent<TowerMan>();
			watch.asHuman = ID.Crossbow;
			watch.asGoblin = ID.GoblinRanged;
			Set(watch, "sID", (int)ID.GoblinRanged);
		});
	}

	/// <summary>
	/// A unit: its animator plays walk, stay and hit towards each side, a hit sending doAttack
	/// halfway through it. Units are not tapped, so they hold no collider.
	/// </summary>
	static void UnitPrefab(string name)
	{
		Engine.RegisterPrefab(name, go =>
		{
			go.AddComponent<SpriteRenderer>();
			go.AddComponent<UnitComponent>();
			go.AddComponent<Animator>().runtimeAnimatorController = UnitController();
		});
	}

	/// <summary>
	/// The dragon: its model is a child that turns, and its rise and landing clips end by telling
	/// it so.
	/// </summary>
	static void Dragon(GameObject go)
	{
		go.AddComponent<SpriteRenderer>();
		go.AddComponent<UnitComponent>();
		Child(go.transform, "Model").AddComponent<SpriteRenderer>();
		RuntimeAnimatorController flight = UnitController();
		var states = new List<AnimationClip>(flight.animationClips);
		foreach(string side in new[] { "_up", "_side", "_down" })
		{
			foreach(string clip in new[] { "rise", "land" })
				states.Add(new AnimationClip { name = clip + side, length = 0.5f, events = new[] { new AnimationEvent { time = 0.5f, functionName = "halfStateEnded" } } });
		}
		flight.animationClips = states.ToArray();
		go.AddComponent<Animator>().runtimeAnimatorController = flight;
	}

	static Sprite Blank(string name)
	{
		return (Sprite)Resources.Load(name, typeof(Sprite));
	}

	static RuntimeAnimatorController UnitController()
	{
		var states = new List<AnimationClip>();
		foreach(string side in new[] { "_up", "_side", "_down" })
		{
			states.Add(new AnimationClip { name = "walk" + side, length = 1f, loop = true });
			states.Add(new AnimationClip { name = "stay" + side, length = 1f, loop = true });
			states.Add(new AnimationClip { name = "hit" + side, length = 1f, loop = true,
				events = new[] { new AnimationEvent { time = 0.5f, functionName = "doAttack" } } });
		}
		return new RuntimeAnimatorController { animationClips = states.ToArray() };
	}

	/// <summary>
	/// The scaffold and the effects that PrefabData items name.
	/// </summary>
	static void Effect(GameObject go, string name)
	{
		if(name != "Scaffold")
		{
			go.AddComponent<ParticleSystem>();
			return;
		}
		Scaffold scaffold = go.AddComponent<Scaffold>();
		scaffold.mainSprite = Child(go.transform, "Main");
		scaffold.mainSprite.AddComponent<SpriteRenderer>();
		scaffold.segment = Child(go.transform, "Segment");
		scaffold.segment.AddComponent<SpriteRenderer>();
		scaffold.segment.SetActive(false);
	}

	static void RegisterPools()
	{
		Engine.RegisterPrefab("Pools", root =>
		{
			Pool(root, Hash.combatPool, typeof(Ghost), Hash.ghostPrefab, Hash.gravePrefab, Hash.bigBuidlingExplosionPrefab,
				Hash.smallBuidlingExplosionPrefab, Hash.bridgeExplosionPrefab, "Ruins 1", "Ruins 2", "Ruins 3", "Ruins 4");
			Pool(root, Hash.particlesPool, typeof(IslandHighlight), Hash.islandHighlightPrefab, Hash.graveDustPrefab, Hash.smokePrefab, "_debug_renderer_cube");
			Pool(root, Hash.projectilesPool, null);
		});
	}

	/// <summary>
	/// A pool of the named prefabs; the first holds the given script, the others are effects.
	/// </summary>
	static void Pool(GameObject root, string name, Type first, params string[] prefabs)
	{
		var pool = Child(root.transform, name).AddComponent<SpawnPool>();
		pool.poolName = name;
		for(int i = 0; i < prefabs.Length; i++)
			pool.prefabs.Add(Prefab(prefabs[i], i == 0 ? first : typeof(ParticleSystem)).transform);
	}
}
