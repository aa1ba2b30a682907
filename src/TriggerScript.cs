/*
 * Holds trigger data and the components that fire scenario steps. ScenarioTrigger describes one
 * condition, while DistanceTrigger and DamageTrigger watch a position or HP, invoke their callback
 * once and remove themselves. HealerProtection reuses the HP check to refill a unit while its
 * healer exists.
 */
using UnityEngine;
using System;

[System.Serializable]
public class ScenarioTrigger {
	public TriggerType type;
	public GUIManager.TutorialButton button;
	public ID buildingID;
	public GameObject target;
	public GameObject main;
	public float trigValue;
	/// <summary>
	/// A sleeper trigger survives killTrigger when the scenario moves on to its next step.
	/// </summary>
	public bool sleeper;
}
public class TriggerBase : MonoBehaviour {
	public delegate void TriggerEvent();
	public bool sleeper;
	public virtual void killTrigger() {
		if (!sleeper) {
			Destroy(this);
		}
	}
}
public class DistanceTrigger : TriggerBase {
	public Transform walker;
	public float distance;
	public TriggerEvent walkerInRadius;
	
	void Update () {
		// Checked every frame; the trigger fires once, then removes itself.
		if (Vector3.Distance(walker.position, transform.position) <= distance) {
			walkerInRadius();
			Destroy(this);
		}
	}
}
public class DamageTrigger : TriggerBase {
	public float HPPercent;
	public TriggerEvent damagedEnough;
	public virtual void tryTrigger(DamageDealer unit) {
		// Compares the HP fraction with a percent. For example, HP 30 of max 100 with HPPercent 30
		// gives 0.3 <= 0.3, so it fires.
		if ((float)unit.HP / (float) unit.data.maxHP[unit.idx] <= HPPercent / 100f) {
			unit.onHpChanged -= tryTrigger;
			// HP is lifted to at least 1 and dead is set before the callback runs.
			if (unit.HP <= 0) {
				unit.HP = 1;
			}
			unit.dead = true;
			damagedEnough();
			Destroy(this);
		}
	}
}
public class HealerProtection : DamageTrigger {
	public SceneTalk hint;
	public GameObject healParticlesPrefab;
	public GameObject healer;
	void Start() {
		GetComponent<DamageDealer>().onHpChanged += tryTrigger;
		// A negative id makes the hint's play stop all units.
		hint.id = -1;
	}
	public override void tryTrigger(DamageDealer unit) {
		if ((float)unit.HP / (float)unit.data.maxHP[unit.idx] <= HPPercent / 100f) {
			// Once the healer is gone, the protection unsubscribes and removes itself. Until then,
			// each drop below the threshold shows the hint and refills HP to the maximum for the
			// unit's level.
			if (healer == null) {
				unit.onHpChanged -= tryTrigger;
				Destroy(this);
			}
			else {
				hint.play();
				unit.HP = unit.data.maxHP[unit.idx];
				GameObject particles = (GameObject)GameObject.Instantiate(healParticlesPrefab);
				particles.transform.position = transform.position;
				particles.SetActive(true);
			}
		}
	}
	/// <summary>
	/// Empty, so scenario step changes never remove this protection.
	/// </summary>
	public override void killTrigger() {}
}
