/*
 * Base unit registry for a scene. Awake registers it as Static's uManager and adopts every Unit
 * already in the scene. Each spawn overload instantiates a unit, lets AttachUnitScript choose its
 * component and adds it to units. Subclasses change how units are spawned from saved PUnit data
 * and which scripts are attached. The stop and play methods toggle the enabled flag of the listed
 * units.
 */
using UnityEngine;
using System.Collections.Generic;

public class UnitManager : MonoBehaviour
{
	public List<Unit> units = new List<Unit>();
	
	public virtual void Awake()
	{
		if (Static.instance != null)
		{
			Static.instance.uManager = this;
		}
		Unit[] spawnedUnits = FindObjectsOfType<Unit>();
		foreach (var spawnedUnit in spawnedUnits)
		{
			spawnedUnit.Deserialize();
			units.Add(spawnedUnit);
		}
	}
	
	public Unit spawn(int dataID, int level = 1, bool withProfile = false, bool withSceneObjects = true)
	{
		// Logs and returns null when no Data has the ID.
		Data EntData = Item.GetAll<Data>().Find(x => x.ID == dataID);
		if (EntData == null)
		{
			Debug.Log("Database EntityData Not Found!");
			return null;
		}
		return spawn(EntData as IUnitData, level, withProfile, withSceneObjects);
	}
	
	public void stopAllUnits()
	{
		foreach (var unit in units)
		{
			if (!(unit is Spell))
			{
				unit.enabled = false;
			}
			Mover mover = unit as Mover;
			if (mover != null && mover.team != UnitTeam.Furniture)
			{
				mover.changeAnim(Mover.anim.stay);
			}
		}
		if(Static.instance.sManager is ExploreSManager)
		{
			((ExploreSManager)Static.instance.sManager).hero.Stay();
		}
	}

	public void playAllUnits()
	{
		foreach (var unit in units)
		{
			if (!unit) {continue;}
			// Furniture Attackers stay disabled when play resumes.
			if (unit.GetType() == typeof(Attacker) || unit.GetType().IsSubclassOf (typeof(Attacker)))
			{
				if (((Attacker)unit).team == UnitTeam.Furniture)
				{
					unit.enabled = false;
					continue;
				}
			}
			unit.enabled = true;
		}
	}

	public Unit spawn(IUnitData entData, int level = 1, bool withProfile = false, bool withSceneObjects = true)
	{
		// The level is clamped to 1..max and turned into a zero-based index. For example, level 0
		// uses index 0, and level 7 with max 5 uses index 4.
		level = Mathf.Clamp(level, 1, entData.getMaxLevel());
		int idx = level - 1;
		
		GameObject entityObject = Instantiate(entData.visual[idx]) as GameObject;
		entityObject.name = entityObject.name.Replace("(Clone)", string.Empty);
		Unit ent = AttachUnitScript(entityObject, entData);
		// Falls back to a plain Unit when no subclass script was attached.
		if (ent == null)
		{
			ent = entityObject.AddComponent<Unit>();
		}
		ent.data = entData;
		ent.idx = idx;
		if (ent is DamageDealer)
		{
			(ent as DamageDealer).HP = (entData as UnitData).maxHP[idx];
		}
		ent.Serialize();
		units.Add(ent);
		if(withSceneObjects) {
			AttachObjects(ent);
		}
		if(withProfile)
		{
			ent.saveProfile();
		}
		return ent;
	}

	public virtual Unit spawn(PUnit pData)
	{
		Unit ent = spawn(pData.id, pData.level);
		if (ent != null)
		{
			ent.pData = pData;
			ent.loadProfile();
		}
		return ent;
	}

	public virtual void kill(Unit ent)
	{
		units.Remove(ent);
		// A tower's watch unit is removed from the list as well, but only the tower's own object
		// is destroyed here.
		if (ent is Tower && (ent as Tower).watch != null)
		{
			units.Remove((ent as Tower).watch);
		}
		Destroy(ent.gameObject);
	}
	
	public List<Unit> getAllUnits()
	{
		// Returns the live list, not a copy.
		return this.units;
	}

	public virtual Unit AttachUnitScript(GameObject entityObject, IUnitData entityData)
	{
		if (entityData.GetType() == typeof(MeleeData) || entityData.GetType().IsSubclassOf (typeof(MeleeData)))
		{
			return entityObject.AddComponent<Attacker>();
		}
		return null;
	}

	public virtual void AttachObjects(Unit unit)
	{
	}
}
