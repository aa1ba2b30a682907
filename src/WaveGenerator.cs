using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tower defense on the DefenseUManager object: it clears the map for the player's buildings,
/// sends the waves by boat, pays each beaten wave's loot and the rating for the whole defense.
/// </summary>
public class WaveGenerator : MonoBehaviour
{
	/// <summary>
	/// The islands of the map; the player's buildings add theirs when they are spawned.
	/// </summary>
	public List<GameObject> tiles = new List<GameObject>();
	public int waveCount = 3;
	public int unitsPerBoat = 5;
	/// <summary>
	/// Loot of the waves in turn; wave n pays lootPerWave·n.
	/// </summary>
	public ResourceType[] lootTypes = { ResourceType.Gold, ResourceType.Wood, ResourceType.Stone };
	public int lootPerWave = 50;
	public int baseWinRate = 20;
	public int waveWinRate = 5;
	public int baseLooseRate = 10;

	[NonSerialized]
	public bool initialWave = true;
	[NonSerialized]
	public ResourceType nextRes;
	[NonSerialized]
	public int nextLoot;
	[NonSerialized]
	public int winRate;
	[NonSerialized]
	public int winRateDelta;
	[NonSerialized]
	public int looseRate;

	private DefenseUManager uManager;
	private int wave;
	private int waveSize;
	private bool waveRunning;
	private readonly List<DamageDealer> landed = new List<DamageDealer>();

	/// <summary>
	/// The coming wave's number and the number of waves.
	/// </summary>
	public int[] getWaves
	{
		get { return new int[] { Mathf.Min(wave + 1, waveCount), waveCount }; }
	}

	public void cleanMap()
	{
		foreach (GameObject tile in tiles)
		{
			Destroy(tile);
		}
		tiles.Clear();
	}

	private void Start()
	{
		uManager = GetComponent<DefenseUManager>();
		Refresh();
		GUIManager.instance.UpdateDefRate();
	}

	/// <summary>
	/// Loot of the coming wave and the rating at stake. The win shrinks and the loss grows by one
	/// per 100 rating; each beaten wave adds waveWinRate to the win, and no loss goes below zero.
	/// </summary>
	private void Refresh()
	{
		int rating = PPlayer.resources[ResourceType.RatingTD];
		nextRes = lootTypes[wave % lootTypes.Length];
		nextLoot = lootPerWave * (wave + 1);
		winRate = Mathf.Max(1, baseWinRate - rating / 100);
		winRateDelta = wave * waveWinRate;
		looseRate = Mathf.Min(rating, baseLooseRate + rating / 100);
	}

	/// <summary>
	/// Wave n comes in n boats of unitsPerBoat units each, drawn from the defenders that the
	/// player's progress has met, one level above the unlocked episode per wave.
	/// </summary>
	public void LaunchWave()
	{
		List<MeleeData> pool = new List<MeleeData>();
		foreach (GenDefenderData defender in Item.GetAll<GenDefenderData>())
		{
			if (defender.data is MeleeData && Player.checkProgress(defender.storyLevel, Player.lastCompleteMap))
			{
				pool.Add(defender.data as MeleeData);
			}
		}
		IslandData boatIsland = Item.GetAll<IslandData>().Find(x => x.size == 4 && x.type == IslandData.TileType.Ice);
		int level = Player.unlockedEpisode + 1 + wave;

		landed.Clear();
		waveSize = 0;
		for (int b = 0; b <= wave && pool.Count > 0; b++)
		{
			Dictionary<MeleeData, int> units = new Dictionary<MeleeData, int>();
			for (int i = 0; i < unitsPerBoat; i++)
			{
				MeleeData unit = pool[UnityEngine.Random.Range(0, pool.Count)];
				units[unit] = units.ContainsKey(unit) ? units[unit] + 1 : 1;
			}
			waveSize += unitsPerBoat;

			GameObject boat = Instantiate(boatIsland.prefab) as GameObject;
			boat.transform.position = LandingPoint(boatIsland.size);
			BoatWave boatWave = boat.AddComponent<BoatWave>();
			boatWave.size = boatIsland.size + 0.2f;
			boatWave.waveUnits = units;
			boatWave.level = level;
		}
		waveRunning = true;
	}

	/// <summary>
	/// A random side of the map; the boat, whose pivot is its corner, lands against the outermost
	/// tile on that side.
	/// </summary>
	private Vector3 LandingPoint(float size)
	{
		int side = UnityEngine.Random.Range(0, 4);
		int axis = side < 2 ? 0 : 2;
		int other = 2 - axis;
		bool positive = side % 2 == 1;

		Bounds outer = new Bounds();
		float reach = float.MinValue;
		foreach (GameObject tile in tiles)
		{
			Bounds bounds = tile.GetComponent<Collider>().bounds;
			float tileReach = positive ? bounds.max[axis] : -bounds.min[axis];
			if (tileReach > reach)
			{
				reach = tileReach;
				outer = bounds;
			}
		}

		Vector3 point = Vector3.zero;
		point[axis] = positive ? outer.max[axis] : outer.min[axis] - size;
		point[other] = outer.center[other] - size / 2;
		return new Vector3(Mathf.RoundToInt(point.x), 0, Mathf.RoundToInt(point.z));
	}

	/// <summary>
	/// A wave is beaten once all its units have landed and none of them is left. Its loot is
	/// paid; after the last wave the defense is won, otherwise the timer stops and the combat menu
	/// offers the next wave.
	/// </summary>
	private void Update()
	{
		if (!waveRunning)
		{
			return;
		}

		List<DamageDealer> alive = uManager.getUnitsByTeam(UnitTeam.Defenders);
		foreach (DamageDealer unit in alive)
		{
			if (!landed.Contains(unit))
			{
				landed.Add(unit);
			}
		}
		if (landed.Count < waveSize || alive.Count > 0)
		{
			return;
		}

		waveRunning = false;
		Production.AddToPlayer(nextRes, nextLoot);
		uManager.resourcesLoot[nextRes] += nextLoot;
		GUIManager.instance.UpdateLoot();
		wave++;

		BattleSManager sManager = Static.instance.sManager as BattleSManager;
		if (wave >= waveCount)
		{
			sManager.BattleFinal(true);
			return;
		}

		initialWave = false;
		Refresh();
		sManager.PauseCombat();
		GUIManager.instance.ShowCombatMenu(true);
		GUIManager.instance.UpdateDefRate();
	}

	/// <summary>
	/// A won defense gives its rating and keeps the held land for another period, after which
	/// the next defense waits TDWaitTime; a lost one costs looseRate.
	/// </summary>
	public void ApplyResult(bool victory)
	{
		waveRunning = false;
		if (victory)
		{
			PPlayer.resources[ResourceType.RatingTD] += winRate + winRateDelta;
			PPlayer.scenariosUnlock[Player.looseStamp] = Production.currentTimestamp + Player.deIslingTime + Player.TDWaitTime;
		}
		else
		{
			PPlayer.resources[ResourceType.RatingTD] -= looseRate;
		}
	}
}
