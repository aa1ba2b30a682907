/*
 * Replaces stats of chosen unit, tower or spell data by editing cloned Data assets stored in
 * takeOver by ID. The clones exist only after init runs, and Start removes the component when it
 * has no overrides.
 */
using UnityEngine;
using System.Collections.Generic;

public class UnitStatOverride : MonoBehaviour {
	[System.Serializable]
	public class SingleOverride {
		public ID target;
		public OverrideStat targetStat;
		public float newValue;
	}
	public enum OverrideStat { HP, damage, range }
	public SingleOverride[] overrides;
	public Dictionary<ID, Data> takeOver = new Dictionary<ID, Data>();
	void Start() {
		if (overrides.Length == 0) {
			Destroy(this);
		}
	}
	public void init() {
		for (int i = 0; i < overrides.Length; i++) {
			Data d;
			// Several overrides for one ID edit the same clone, and a repeated init reuses clones
			// already stored.
			if (takeOver.ContainsKey(overrides[i].target)) {
				d = takeOver[overrides[i].target];
			}
			else {
				Data mold = Item.GetAll<Data>().Find(x => x.ID == (int)overrides[i].target);
				if (mold == null) continue;
				d = (Data)GameObject.Instantiate(mold);
			}
			// The new value is truncated to int and written for every level from 0 to maxLevel -
			// 1, so 12.7 becomes 12.
			if (overrides[i].targetStat == OverrideStat.HP) {
				if ((d as UnitData)) {
					for (int j = 0; j < d.maxLevel; j++) {
						((UnitData)d).maxHP[j] = (int)overrides[i].newValue;
					}
				}
				else continue;
			}
			else if (overrides[i].targetStat == OverrideStat.damage) {
				if ((d as MeleeData)) {
					for (int j = 0; j < d.maxLevel; j++) {
						((MeleeData)d).damage[j] = (int)overrides[i].newValue;
					}
				}
				else if ((d as TowerData)) {
					for (int j = 0; j < d.maxLevel; j++) {
						((TowerData)d).damage[j] = (int)overrides[i].newValue;
					}
				}
				else if ((d as SpellRangedData)) {
					for (int j = 0; j < d.maxLevel; j++) {
						((SpellRangedData)d).bulletValue[j] = (int)overrides[i].newValue;
					}
				}
				else continue;
			}
			// A data type lacking the stat skips this store through continue, so a fresh clone is
			// dropped. range has no branch and stores the clone unchanged.
			if (!takeOver.ContainsKey(overrides[i].target)) {
				takeOver[overrides[i].target] = d;
			}
		}
	}
}
