/*
 * Reuses and deserializes a Unit already on the prefab; otherwise adds ExploreBuilding for
 * BuildingData, or returns null.
 */
using UnityEngine;

public class ExploreUManager : UnitManager
{
	public override Unit AttachUnitScript(GameObject entObject, IUnitData entData)
	{
		Unit ent = entObject.GetComponent<Unit>();
		if (ent == null)
		{
			if (entData as BuildingData)
			{
				ent = entObject.AddComponent<ExploreBuilding>();
			}
		}
		else
		{
			ent.Deserialize();
		}
		return ent;
	}
}
