/*
 * IUnitData is the common view of unit, city-unit and spell records: ID, max level and visual
 * prefabs. UnitData meets it through Data's getID and getMaxLevel and its prefab array.
 */
using UnityEngine;

public interface IUnitData
{
	int getID();
	int getMaxLevel();
	GameObject[] visual { get; }
}

public class UnitData: Data, IUnitData
{
	public UnitGroup group;
	public GameObject[] prefab;
	public int[] maxHP;

	public GameObject[] visual {
		get {
			return prefab;
		}
	}

	int IUnitData.getID()
	{
		return this.getID();
	}
}
