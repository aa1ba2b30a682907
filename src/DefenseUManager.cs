/*
 * Battle unit manager for the defense scene. On Awake it clears the map through the WaveGenerator
 * and spawns each saved PUniqueUnit that has no unit yet. Each one is placed at its saved position
 * and its parent object is registered in the generator's tiles.
 */
using UnityEngine;
using System.Collections.Generic;

public class DefenseUManager : BattleUManager
{
	[System.NonSerialized]
	public WaveGenerator generator;
	
	public override void Awake()
	{
		base.Awake();
		generator = GetComponent<WaveGenerator>();
		generator.cleanMap();
		List<PUniqueUnit> uniqueUnits = PItem.GetAll<PUniqueUnit>();
		foreach (var pData in uniqueUnits)
		{
			if (pData.unit == null)
			{
				spawn(pData);
			}
		}
    }
	
    public override Unit spawn(PUnit pData)
	{
		IUnitData entData = Data.GetByID(pData.id) as IUnitData;
        Unit ent;
        // A CityUnitData is unwrapped to its inner data before spawning, at the saved level and
        // without saving a profile.
        if (entData as CityUnitData)
        {
            ent = spawn((entData as CityUnitData).data, pData.level, false, true);
        }
        else
        {
            ent = spawn(entData, pData.level, false, true);
        }
        ent.pData = pData;
		if (pData is PUniqueUnit)
        {
            // This moves the unit's parent, so the spawned unit must already sit under a parent.
            ent.transform.parent.position = (pData as PUniqueUnit).pos;
            if (generator != null)
            {
                generator.tiles.Add(ent.transform.parent.gameObject);
            }
            // Hack for disable collider.
            if (pData.data.getID() == (int)ID.BuildingPortal && ent is DamageDealer)
            {
                (ent as DamageDealer).team = UnitTeam.Furniture;
            }
        }
        return ent;
	}
	
	public override Unit AttachUnitScript(GameObject entObject, IUnitData entData)
	{
		// IDs 48 and 49 get an extra component, but the unit returned still comes from the base
		// class.
		if (entData.getID() == 48)
		{
			entObject.AddComponent<BattleBarrack>();
		}
        else if (entData.getID() == 49)
        {
            entObject.AddComponent<BattleHeroCamp>();
        }
		return base.AttachUnitScript(entObject, entData);
	}
}
