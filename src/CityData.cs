/*
 * Inspector-editable records for city heroes, troops, walls, towers, storages, mines, barracks and
 * mage towers, all layered on Data. CityUnitData wraps a UnitData held in data and forwards visual
 * and getMaxLevel to it. CityBuildingData adds copyRequire, a list of how many copies are allowed
 * at each castle level, which its availability members read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

[Serializable]
public class HeroData : CityUnitData
{
	public int[] expReq;
	public int[] numArtSlots;
}

[Serializable]
public class MeleeData : UnitData {

	public Sprite mainImage;
	public UnitRole role;
	public int hireRoom;
	public int[] damage;
	public float moveSpeed;
	public float attackSpeed;
	public float attackRange;
}

public class RangerData: MeleeData {

	public GameObject bulletPrefab;
}

public class WallData : BuildingData {

	public List<Sprite> sprites;
	public int ratio;
}

[Serializable]
public class StorageData : CityBuildingData {
	public int[] capacity;
	public ResourceType resorceType;
}

[Serializable]
public class MineData : StorageData
{
	public int[] resourceRate;
}

public class TowerData: BuildingData {

	public int [] damage;
	public float attackSpeed;
	public GameObject bulletPrefab;
	public float attackRange;
}

public class BarrackData: CityBuildingData {
	public int[] capacity;
}

public class CityBuildingData : CityUnitData {
	public Category category;
	public string localizationKey;
	public List<int> copyRequire;

	public Sprite interactIcon;
	public string interactIconTag;

	/// <summary>
	/// The castle level is clamped to the last index of copyRequire. For example, with copyRequire
	/// [0,1,2] and castle level 5, the result is 2. A null or empty list, or a negative level,
	/// gives 0.
	/// </summary>
	public int amountAvailable
	{
		get
		{
			var level = copyRequire == null ? -1 : Mathf.Min(Production.castleLevel, copyRequire.Count - 1);
			return (level < 0) || copyRequire == null ? 0 : copyRequire[level];
		}
	}

	/// <summary>
	/// Returns the first index whose allowed count is nonzero, or -1 when every entry is zero.
	/// copyRequire must be non-null here.
	/// </summary>
	public int firstAvailableAt
	{
		get
		{
			return copyRequire.FindIndex(a => a != 0);
		}
	}

	/// <summary>
	/// Returns the first index whose allowed count exceeds currentCount. For example, [0,1,1,3]
	/// with a count of 1 gives 3. A null list, an empty list or no such index all give 0, the same
	/// value as index 0.
	/// </summary>
	public int moreAvailableAt(int currentCount)
	{
		if(copyRequire != null && copyRequire.Count > 0)
		{
			for(int i=0; i<copyRequire.Count; i++)
			{
				if(copyRequire[i] > currentCount)
					return i;
			}
		}
		return 0;
	}

	/// <summary>
	/// Hides the base data field and casts it to BuildingData, which yields null when the assigned
	/// UnitData is not a BuildingData.
	/// </summary>
	public new BuildingData data {
		get 
		{
			return base.data as BuildingData;
		}
	}
}

public class MageTowerData: CityBuildingData {
	
	public List<int> numSlots;
}

public class CityMeleeData : CityUnitData {

	public int[] hirePrice;
	public float hireTime;

	public Vector2 appear;
}

public class CityUnitData: Data, IUnitData {

	public EnumDictionary[] price;
	public int[] buildingTime;
	public int[] levelReq;
	public Sprite activIcon;
	public Sprite noactivIcon;
	public UnitData data;

	/// <summary>
	/// Reads through data, so data must be assigned before visual or getMaxLevel is used.
	/// </summary>
	public GameObject[] visual {
		get {
			return data.prefab;
		}
	}

	public virtual int getMaxLevel()
	{
		return data.getMaxLevel();
	}

	/// <summary>
	/// The resource that units of this data carry as loot: none, as the player's units carry none.
	/// </summary>
	public ResourceType resourceType {
		get { return ResourceType.NoType; }
	}

	int IUnitData.getID ()
	{
		return this.getID();
	}
}
