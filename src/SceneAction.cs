/*
 * Runs one scripted cinematic step on a scene object. Depending on the action, it shows, hides,
 * walks, teleports, animates, kills or activates the actor, or it starts another scenario attached
 * to the actor. SceneBasic.play runs first to pause units and drop the step's input hooks.
 * Walking, dying and camera focus act fully only when the step is standalone or is its scenario's
 * current step. Otherwise, such as when loading replays earlier steps, a walk becomes a teleport
 * and a death becomes a plain hide. Completion goes through imDone, either at the end of play or
 * later from a mover, a distance trigger or a subscene callback.
 */
using UnityEngine;

[System.Serializable]
public class SceneAction : SceneBasic {
	public GameObject actor;
	public GameObject target;
	public CinematicAction action;
	/// <summary>
	/// When set, SceneScenario.loadScene replays this step if it lies before the step being
	/// resumed, so the scene state matches.
	/// </summary>
	public bool performOnLoad;
	public bool focusIt = true;
	public override void play() {
		base.play();
		// A nonStop scenario only pans the camera once to where the actor is now; a blocking one
		// keeps following the actor's transform.
		if (focusIt && parent != null && parent.currentStep == id) {
			if (parent.nonStop) {
				Static.instance.MainCamera.Show(actor.transform.position);
			}
			else {
				Static.instance.MainCamera.target = actor.transform;
			}
		}
		// Any branch that hands imDone to a later callback clears this flag, so the step does not
		// also finish right away.
		bool bottomCall = true;
		if (action == CinematicAction.actorOn) {
			actor.SetActive(true);
		}
		else if (action == CinematicAction.walk && (parent == null || id == parent.currentStep)) {
			Attacker att = actor.GetComponent<Attacker>();
			Hero hero = actor.GetComponent<Hero>();
			Dragon drago = actor.GetComponent<Dragon>();
			if (drago != null) {
				// The dragon gets the target as its only waypoint and is taken out of the unit
				// manager's list of units before it starts moving.
				drago.wayPoints.Clear();
				drago.wayPoints.Add(target.transform);
				drago.enabled = true;
				Static.instance.uManager.getAllUnits().Remove(drago);
				drago.moveToNext();
			}
			else if (att != null) {
				// An existing CinematicMover is reused. Clearing the unit's target and recomputing
				// the path to the target position start the walk.
				CinematicMover mover = actor.GetComponent<CinematicMover>();
				if (mover == null) {
					mover = actor.AddComponent<CinematicMover>();
				}
				mover.unit = att;
				mover.unit.target = null;
				mover.unit.CheckPath(target.transform.position);
				mover.sleeper = true;
				mover.target = target.transform.position;
				if (waitForIt) {
					mover.unitReached = imDone;
					bottomCall = false;
				}
			}
			else if (hero != null) {
				if (waitForIt) {
					// The 0.25 radius trigger sits on the target and is added before the move
					// starts, so the hero's arrival finishes the step through imDone.
					DistanceTrigger trigger = target.AddComponent<DistanceTrigger>();
					trigger.distance = 0.25f;
					trigger.walker = actor.transform;
					trigger.walkerInRadius = imDone;
					bottomCall = false;
				}
				hero.MoveToPoint(target.transform.position, true);
			}
			else {
				Debug.LogError("Tried to walk an unwalking object!");
			}
		}
		else if (action == CinematicAction.jump || (action == CinematicAction.walk && parent != null && id != parent.currentStep)) {
			actor.transform.position = target.transform.position;
		}
		else if (action == CinematicAction.attack) {
			Mover unit = actor.GetComponent<Mover>();
			CinematicAnim cAnim = actor.GetComponent<CinematicAnim>();
			if (unit != null) {
				if (target != null) {
					unit.CheckAnimDirection(target.transform.position);
				}
				unit.changeAnim(Mover.anim.hit);
				if (unit is Attacker) {
					((Attacker)unit).isAttacking = true;
					// For an archer with a damageable target, the hit becomes a real targeted
					// attack. All onHpChanged subscribers of the target are dropped, including any
					// DamageTrigger listening on it.
					if (unit is Archer && target != null && target.GetComponent<DamageDealer>()) {
						// Translating melee attack into ranged one. Stop that, guys.
						DamageDealer uTarget = target.GetComponent<DamageDealer>();
						((Attacker)unit).SetTarget(uTarget);
						uTarget.onHpChanged = null;
					}
				}
			}
			else if (cAnim != null) {
				cAnim.Play();
			}
		}
		else if (action == CinematicAction.face) {
			Mover unit = actor.GetComponent<Mover>();
			if (unit != null && target != null) {
				unit.changeAnim(Mover.anim.stay);
				unit.CheckAnimDirection(target.transform.position);
			}
		}
		else if (action == CinematicAction.hide || (action == CinematicAction.die && parent != null && id != parent.currentStep)) {
			actor.SetActive(false);
		}
		else if (action == CinematicAction.die) {
			Unit unit = actor.GetComponent<Unit>();
			// In battle the unit manager performs the kill. Elsewhere the actor is deactivated and
			// a pooled effect matches its kind: an explosion for a bridge block with no Unit, a
			// ghost for a fighting unit, and a small explosion for buildings.
			if (Static.instance.uManager is BattleUManager) {
				(Static.instance.uManager as BattleUManager).kill(unit);
			}
			else {
				actor.SetActive(false);
				if (unit == null) {
					BridgeBlock block = actor.GetComponent<BridgeBlock>();
					if (block != null) {
						PoolManager.Pools["Combat"].Spawn("Big Building Explosion (no collision)", this.actor.transform.position, Hash.coneUpRotation);
					}
				}
				if (unit is Attacker) {
					PoolManager.Pools["Combat"].Spawn("Ghost", unit.transform.position, Quaternion.identity);
				}
				else if (unit is BattleBuilding || unit is ExploreBuilding) {
					PoolManager.Pools["Combat"].Spawn("Small Building Explosion", unit.transform.position, Hash.coneUpRotation);
				}
			}
		}
		else if (action == CinematicAction.activate) {
			Altar altar = this.actor.GetComponent<Altar>();
			DamageDealer dmgDealer = this.actor.GetComponent<DamageDealer>();
			// The altar's ID is passed to the explore map to open its road; a damage dealer
			// instead switches team.
			if (altar != null) {
				((Static.instance.sManager) as ExploreSManager).map.tryActivateRoad(altar.ID);
			}
			else if (dmgDealer != null) {
				dmgDealer.team = UnitTeam.Attackers;
			}
		}
		else {
			// Reached for oldScene. The actor's own SceneScenario resumes from its current step.
			// With waitForIt this step completes only when that subscenario ends; in a buildGold
			// tutorial line, the subscenario's end force-ends the parent instead.
			SceneScenario scene = this.actor.GetComponent<SceneScenario>();
			if (scene != null) {
				scene.loadScene();
				if (waitForIt) {
					bottomCall = false;
					scene.subsceneEnd += imDone;
				}
				else if (parent != null && parent.ttrLine == TutorialLines.buildGold) {
					scene.subsceneEnd += parent.forceEnd;
				}
			}
		}
		if (action == CinematicAction.actorOn || action == CinematicAction.hide) {
			// Используется в соседних триггерах, таких как: действие из свитка
			// выполнялось сразу же, а не ждало выполнения предыдущего шага
			if (target != null && (parent == null || id == parent.currentStep)) {
				// A target that was a child of the actor, which is now inactive, is moved up to
				// the actor's parent so that activating it makes it visible.
				if (action == CinematicAction.hide && target.transform.parent == actor.transform) {
					target.transform.parent = actor.transform.parent;
				}
				// An infinite scenario spawns a fresh copy at the target's position on each run
				// and leaves the original inactive as the template.
				if (parent == null || !parent.infinite) {
					target.SetActive(true);
				}
				else {
					GameObject instance = (GameObject)GameObject.Instantiate(target);
					instance.transform.position = target.transform.position;
					instance.SetActive(true);
				}
			}
		}
		if (bottomCall) {
			imDone();
		}
	}
}
public enum CinematicAction {
	actorOn,
	hide,
	walk,
	die,
	attack,
	face,
	jump,
	activate,
	oldScene,
}
