using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The explore island. A generated island is built from a seed and the progress it was opened at,
/// so the same pair gives the same battles, roads, loot and bridges in the same order, and a saved
/// PExploreScenario applies to them again. A hand-made island is placed under this object in the
/// scene, with its roads and main objective set here.
/// </summary>
public class MapManager : MonoBehaviour
{
	/// <summary>
	/// A way that stays closed until its altar is lit; a locked one first needs the keystone of
	/// its altar's colour.
	/// </summary>
	[Serializable]
	public class Road
	{
		public Altar altar;
		public GameObject[] blocks;
		public AltarState state;
	}

	private static readonly Color[] keyColors = { Color.red, Color.blue, Color.green, Color.yellow };

	public bool handMade;
	public Road[] roads = new Road[0];
	public Loot mainObjective;

	/// <summary>
	/// A generated island is a row of square areas of areaCells (at least 3) cells a side, one
	/// cell of water apart, crossed by a road or a bridge. A cell is the largest default island
	/// tile; this object stands in the middle of the first cell.
	/// </summary>
	public int minAreas = 3;
	public int maxAreas = 5;
	public int areaCells = 3;
	public MapEnemy enemyPrefab;
	public Altar altarPrefab;
	public Bridge bridgePrefab;
	public LootChest keyChestPrefab;
	/// <summary>
	/// A chest holds this much per episode reached, or a single token.
	/// </summary>
	public int lootPerEpisode = 25;

	[NonSerialized]
	public MapEnemy[] battles;
	[NonSerialized]
	public List<Loot> loot;
	[NonSerialized]
	public List<Bridge> buildable;
	[NonSerialized]
	public int seed;
	[NonSerialized]
	public Vector2 openedAt;

	private System.Random random;
	private float cell;

	/// <summary>
	/// Builds or collects the island, numbers the altars after their roads and lets them, and the
	/// keystones, open the roads.
	/// </summary>
	public void init(int seed, Vector2 openedAt)
	{
		this.seed = seed;
		this.openedAt = openedAt;

		if (handMade)
		{
			battles = GetComponentsInChildren<MapEnemy>(true);
			loot = new List<Loot>(GetComponentsInChildren<Loot>(true)).FindAll(x => !(x is MapEnemy));
			buildable = new List<Bridge>(GetComponentsInChildren<Bridge>(true));
		}
		else
		{
			Generate();
		}

		for (int i = 0; i < roads.Length; i++)
		{
			if (roads[i].altar != null)
			{
				roads[i].altar.ID = i;
				roads[i].altar.tapped += tryActivateRoad;
			}
		}
		foreach (Loot item in loot)
		{
			if (item.dropType == Loot.LootType.keystone)
			{
				Color key = (item as LootChest).color;
				item.tapped += delegate { UnlockRoads(key); };
			}
		}
	}

	/// <summary>
	/// Shows the roads, altars and bridges as their states say.
	/// </summary>
	public void initStates()
	{
		foreach (Road road in roads)
		{
			if (road.altar != null)
			{
				road.altar.state = road.state;
			}
			ShowRoad(road, road.state == AltarState.on);
		}
		foreach (Bridge bridge in buildable)
		{
			bridge.initBuildable();
		}
	}

	/// <summary>
	/// Opens the road unless it is still locked.
	/// </summary>
	public void tryActivateRoad(int index)
	{
		Road road = roads[index];
		if (road.state == AltarState.locked)
		{
			return;
		}
		road.state = AltarState.on;
		if (road.altar != null)
		{
			road.altar.state = AltarState.on;
		}
		ShowRoad(road, true);
	}

	private void UnlockRoads(Color key)
	{
		foreach (Road road in roads)
		{
			if (road.state == AltarState.locked && road.altar.color == key)
			{
				road.state = AltarState.off;
				road.altar.unlock();
			}
		}
	}

	private void ShowRoad(Road road, bool open)
	{
		foreach (GameObject block in road.blocks)
		{
			if (open)
			{
				block.SetActive(true);
			}
			Utils.ApplyNavArea(block.GetComponent<Collider>().bounds, open, 0);
			block.SetActive(open);
		}
	}

	/// <summary>
	/// Areas in a row along x, their middle row kept free as the way through. The first area
	/// holds a chest; the others also one or two battles, and the last the main objective, the
	/// strongest defender, at the end of the way. Between two areas lies a bridge or a road with
	/// its altar in the area before it; one road in three is locked, with its keystone chest
	/// beside the altar. Free cells may get decor.
	/// </summary>
	private void Generate()
	{
		random = new System.Random(seed);

		List<IslandData> islands = Item.GetAll<IslandData>().FindAll(x => x.type == IslandData.TileType.Default);
		islands.Sort((a, b) => a.size != b.size ? b.size.CompareTo(a.size) : a.ID.CompareTo(b.ID));
		IslandData tile = islands[0];
		cell = tile.size;
		List<GenDefenderData> defenders = Unlocked<GenDefenderData>(x => x.storyLevel);
		List<GenLootData> chests = Unlocked<GenLootData>(x => x.storyLevel);
		List<GenDecorData> decors = Unlocked<GenDecorData>(x => x.unlock);

		List<MapEnemy> enemies = new List<MapEnemy>();
		List<Road> ways = new List<Road>();
		loot = new List<Loot>();
		buildable = new List<Bridge>();
		mainObjective = null;

		int areas = random.Next(minAreas, maxAreas + 1);
		int mid = areaCells / 2;
		for (int a = 0; a < areas; a++)
		{
			int x0 = a * (areaCells + 1);
			bool last = a == areas - 1;

			// Free cells off the way, in random order.
			List<Vector3> free = new List<Vector3>();
			for (int x = x0; x < x0 + areaCells; x++)
			{
				for (int z = 0; z < areaCells; z++)
				{
					Place(tile.prefab, Corner(x, z));
					if (z != mid)
					{
						free.Insert(random.Next(free.Count + 1), Center(x, z));
					}
				}
			}

			if (last && defenders.Count > 0)
			{
				MapEnemy boss = PlaceEnemy(defenders[defenders.Count - 1], Center(x0 + areaCells - 1, mid));
				enemies.Add(boss);
				mainObjective = boss;
			}
			int guards = a == 0 ? 0 : 1 + random.Next(2);
			for (int i = 0; i < guards && defenders.Count > 0; i++)
			{
				enemies.Add(PlaceEnemy(defenders[random.Next(defenders.Count)], Take(free)));
			}
			if (chests.Count > 0)
			{
				loot.Add(PlaceChest(chests[random.Next(chests.Count)], Take(free)));
			}

			if (!last)
			{
				Vector3 gap = Corner(x0 + areaCells, mid);
				if (random.Next(2) == 0)
				{
					buildable.Add(Place(bridgePrefab, gap));
				}
				else
				{
					Road road = new Road();
					road.blocks = new GameObject[] { Place(tile.prefab, gap) };
					road.altar = Place(altarPrefab, Take(free));
					road.state = AltarState.off;
					if (random.Next(3) == 0)
					{
						LootChest key = Place(keyChestPrefab, Take(free));
						key.dropType = Loot.LootType.keystone;
						key.color = keyColors[ways.Count % keyColors.Length];
						road.altar.color = key.color;
						road.altar.state = AltarState.locked;
						road.state = AltarState.locked;
						loot.Add(key);
					}
					ways.Add(road);
				}
			}

			foreach (Vector3 point in free)
			{
				if (decors.Count > 0 && random.Next(2) == 0)
				{
					GenDecorData decor = decors[random.Next(decors.Count)];
					Place(decor.prefab[random.Next(decor.prefab.Length)], point);
				}
			}
		}

		battles = enemies.ToArray();
		roads = ways.ToArray();
	}

	/// <summary>
	/// The items that the progress the island was opened at has reached, in ID order, so the
	/// order never depends on how the data was loaded.
	/// </summary>
	private List<T> Unlocked<T>(Func<T, Vector2> needed) where T : Data
	{
		List<T> items = Item.GetAll<T>().FindAll(x => Player.checkProgress(needed(x), openedAt));
		items.Sort((a, b) => a.ID.CompareTo(b.ID));
		return items;
	}

	/// <summary>
	/// A copy of the defender's unit stands in the enemy camp until it is beaten.
	/// </summary>
	private MapEnemy PlaceEnemy(GenDefenderData defender, Vector3 position)
	{
		MapEnemy enemy = Place(enemyPrefab, position);
		GameObject look = Instantiate(defender.data.prefab[0]) as GameObject;
		look.transform.parent = enemy.activeState.transform;
		look.transform.localPosition = Vector3.zero;
		return enemy;
	}

	private Loot PlaceChest(GenLootData data, Vector3 position)
	{
		Loot chest = Place(data.building.prefab[0], position).GetComponent<Loot>();
		switch (data.drop)
		{
		case ResourceType.Gold:
			chest.dropType = Loot.LootType.coin;
			break;
		case ResourceType.Gem:
			chest.dropType = Loot.LootType.emerald;
			break;
		case ResourceType.Wood:
			chest.dropType = Loot.LootType.wood;
			break;
		case ResourceType.Stone:
			chest.dropType = Loot.LootType.stone;
			break;
		case ResourceType.Token:
			chest.dropType = Loot.LootType.token;
			break;
		}
		chest.dropCount = data.drop == ResourceType.Token ? 1 : lootPerEpisode * ((int)openedAt.x + 1);
		return chest;
	}

	private T Place<T>(T original, Vector3 position) where T : UnityEngine.Object
	{
		T copy = Instantiate(original) as T;
		Transform copyTransform = copy is Component ? (copy as Component).transform : (copy as GameObject).transform;
		copyTransform.position = position;
		copyTransform.parent = transform;
		return copy;
	}

	private static Vector3 Take(List<Vector3> cells)
	{
		Vector3 point = cells[0];
		cells.RemoveAt(0);
		return point;
	}

	private Vector3 Center(int x, int z)
	{
		return transform.position + new Vector3(x * cell, 0, (z - areaCells / 2) * cell);
	}

	/// <summary>
	/// Island tiles and bridges have their pivot at a corner.
	/// </summary>
	private Vector3 Corner(int x, int z)
	{
		return Center(x, z) - new Vector3(cell * 0.5f, 0, cell * 0.5f);
	}
}
