/*
 * Battle unit manager that spawns saved units at their saved level and position, sets a portal's
 * team to Furniture, and adds extra components for IDs 48 and 49.
 */
using UnityEngine;

public class VampUManager : BattleUManager
{
	public static int over1000;
	public static int over5000 = 0;
	public static int over100;
	
	public override void Awake()
	{
		base.Awake();
	}

    public override Unit spawn(PUnit pData)
	{
		IUnitData entData = Data.GetByID(pData.id) as IUnitData;
        Unit ent;
        // A CityUnitData is unwrapped to its inner data. The unit's parent is moved afterwards, so
        // the unit must already have one.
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
            ent.transform.parent.position = (pData as PUniqueUnit).pos;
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
		// The added component is not what is returned; the result comes from the base class.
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
