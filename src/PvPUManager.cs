/*
 * Battle unit manager for a raid. On Awake it asks DataTransfer for the enemy's profile. When the
 * profile arrives, OnProfileRecived builds the enemy base from it and fills each mine and store
 * with a lootable amount. It then rebuilds navigation, the highlight area and the scene's
 * conditions. The handler unsubscribes itself, so only one profile is handled per scene.
 */
using UnityEngine;
using System.Collections.Generic;

public class PvPUManager : BattleUManager
{
	public List<PItem> enemyProfile;
	
	public override void Awake()
	{
		base.Awake();
		// The handler is subscribed before Attack starts so that the reply cannot be missed.
		DataTransfer.OnReciveProfile += OnProfileRecived;
		StartCoroutine(DataTransfer.Attack(Static.instance.enemy));
	}
	
	// A raid left before the opponent's profile came stops waiting for it.
	private void OnDestroy()
	{
		DataTransfer.OnReciveProfile -= OnProfileRecived;
	}

	private void OnProfileRecived(string profile)
	{
		DataTransfer.OnReciveProfile -= OnProfileRecived;
		
		Debug.Log("Load: " + profile);
		Serializer deserializer = Serializer.DeserializePlayer(profile, false);
		
		Debug.Log(deserializer.PItems.Count);
		
		foreach (PItem item in deserializer.PItems)
		{
			// Each enemy item is passed to PItem.Remove, while the deserialized list itself is
			// kept in enemyProfile.
			PItem.Remove(item);
		}
		enemyProfile = deserializer.PItems;
		
		
		Dictionary<ResourceType, int> lootableAmount = new Dictionary<ResourceType, int>();
		// The profile must hold at least one PPlayer; the first one is used.
		PPlayer enemyPlayer = PItem.GetAll<PPlayer>(deserializer.PItems)[0];
		List<PMine> mines = PItem.GetAll<PMine>(deserializer.PItems);
		
		// Each store gets 30% of the enemy's stock of its type, divided by the number of mines of
		// that type (at least 1). For example, 1000 gold with two gold mines gives 150.
		lootableAmount[ResourceType.Gold] = (int)(enemyPlayer._resources[ResourceType.Gold] * 0.3f / Mathf.Max(PItem.GetAll<PMine>(deserializer.PItems).FindAll(x => x.type == ResourceType.Gold).Count, 1));
		lootableAmount[ResourceType.Iron] = (int)(enemyPlayer._resources[ResourceType.Iron] * 0.3f / Mathf.Max(PItem.GetAll<PMine>(deserializer.PItems).FindAll(x => x.type == ResourceType.Iron).Count, 1));
		lootableAmount[ResourceType.Stone] = (int)(enemyPlayer._resources[ResourceType.Stone] * 0.3f / Mathf.Max(PItem.GetAll<PMine>(deserializer.PItems).FindAll(x => x.type == ResourceType.Stone).Count, 1));
		lootableAmount[ResourceType.Wood] = (int)(enemyPlayer._resources[ResourceType.Wood] * 0.3f / Mathf.Max(PItem.GetAll<PMine>(deserializer.PItems).FindAll(x => x.type == ResourceType.Wood).Count, 1));
		
		List<PUniqueUnit> uniqueUnits = PItem.GetAll<PUniqueUnit>(deserializer.PItems);
		
		foreach (var pData in uniqueUnits)
		{
			if (pData.unit == null)
			{
				DamageDealer dd = spawn(pData) as DamageDealer;
				if (dd)
				{
					dd.team = UnitTeam.Defenders;
				}
				LootableBuilding building = dd as LootableBuilding;
				if (building)
				{
					PMine mine = pData as PMine;
					if (mine != null)
					{
						building.resourceType = mine.type;
						// Mines hold 30% of their own resourceAmount, while stores take the
						// per-type value computed above.
						building.amount = (int)(mine.resourceAmount * 0.3f);
					}
					PStore store = pData as PStore;
					if (store != null)
					{
						building.resourceType = store.type;
						building.amount = lootableAmount[store.type];
					}
				}
			}
		}
		
		// Navigation is rebuilt only once the enemy base exists.
		Static.instance.InitNav();
		
		// The highlight built for the field before the base came is dropped; it is built again below.
		HighlightArea.instance.StopAllCoroutines();
		HighlightArea.instance.gameObject.SetActive(true);
		
		StartCoroutine(HighlightArea.instance.Start());
		
		StartCoroutine(((PvPSManager)Static.instance.sManager).reInitConditions());
		
	}
	
	public override Unit spawn(PUnit pData)
	{
		IUnitData entData = Data.GetByID(pData.id) as IUnitData;
        Unit ent;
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
            // Places the unit's parent at the saved position. Unlike the defense manager, it
            // registers no wave generator tiles.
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
		// IDs 48 and 49 get an extra component, but the unit returned comes from the base class.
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
