using UnityEngine;

public interface IUnitData
{
	int getID();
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
