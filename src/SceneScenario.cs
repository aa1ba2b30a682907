/*
 * Drives a scripted scene as an ordered sequence of steps of four kinds, kept in separate lists,
 * with ids giving the play order. init arms a step's triggers, which call step.play. The step's
 * imDone calls stepEnded, which inits the next id until the list runs out. At the end, a main
 * scenario finishes the battle or explore scene or marks itself finished, while a side script
 * fires subsceneEnd or restarts if infinite. Non-side scenarios register themselves as the single
 * Static.instance.sScenario.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SceneScenario : MonoBehaviour {
	public bool sideScript;
	public bool infinite;
	public string dialogPrefix;
	public bool endScene;
	public bool nonStop;
	public delegate void TriggerEvent();
	/// <summary>
	/// Collects killTrigger of each distance and damage trigger that init creates, and is invoked
	/// at the start of every init.
	/// </summary>
	public TriggerEvent clearTriggers;
	public TriggerEvent subsceneEnd;
	[HideInInspector]
	public List<SceneTalk> talks = new List<SceneTalk>();
	[HideInInspector]
	public List<TutorialStep> tutor = new List<TutorialStep>();
	[HideInInspector]
	public List<SceneAction> acts = new List<SceneAction>();
	[HideInInspector]
	public List<SceneFocus> focus = new List<SceneFocus>();
	/// <summary>
	/// Step ids in play order; getByID returns null for any id not listed here.
	/// </summary>
	[HideInInspector]
	public List<int> ids = new List<int>();
	public int mainStep = -1;
	[HideInInspector]
	public TutorialLines ttrLine = TutorialLines.none;
	/// <summary>
	/// The negative start value makes loadScene begin at ids[0]; Int32.MaxValue marks a finished
	/// main scenario.
	/// </summary>
	public int currentStep = -256;
	public void Awake() {
		if (sideScript) {
			return;
		}
		// A previously registered scenario component is destroyed, so only this one stays
		// registered.
		if (Static.instance.sScenario != null && Static.instance.sScenario != this) {
			Destroy(Static.instance.sScenario);
		}
		Static.instance.sScenario = this;
	}
	/// <summary>
	/// Searches talks, acts, focus, then tutor. A type filter must match exactly, so
	/// typeof(SceneTalk) does not reach TutorialStep items, which live in tutor.
	/// </summary>
	public SceneBasic getByID(int id, Type type = null) {
		if (!ids.Contains(id)) {
			return null;
		}
		if (type == null || type == typeof(SceneTalk))
			foreach (SceneTalk item in talks) {
				if (item.id == id) {
					return item;
				}
			}
		if (type == null || type == typeof(SceneAction))
			foreach (SceneAction item in acts) {
				if (item.id == id) {
					return item;
				}
			}
		if (type == null || type == typeof(SceneFocus))
			foreach (SceneFocus item in focus) {
				if (item.id == id) {
					return item;
				}
			}
		if (type == null || type == typeof(TutorialStep))
			foreach (TutorialStep item in tutor) {
				if (item.id == id) {
					return item;
				}
			}
		return null;
	}

	public int getID {
		get {
			// Gives one above the largest id and ignores negatives because the scan starts at 0.
			// For example, ids {0, 3, 5} give 6 and an empty list gives 0.
			if (ids.Count == 0) {
				return 0;
			}
			int result = 0;
			foreach (int elem in ids) {
				if (elem > result) {
					result = elem;
				}
			}
			return result + 1;
		}
	}

	public void stepEnded(int finID) {
		if (finID != currentStep) {
			return;
		}
		// The scan stops at the last index, so a match there and a missing id both fall to the
		// end-of-sequence branches. With ids {2, 5, 9}, finishing 5 inits 9, while finishing 9
		// ends the sequence.
		int i = 0;
		while (i < ids.Count - 1 && ids[i] != finID) {
			i++;
		}
		if (i < ids.Count - 1 && ids[i] == finID) {
			init(getByID(ids[i+1]));
		}
		else if (!sideScript) {
			if (!Player.combatTutorialComplete) GUIManager.instance.HideDialogMenu();
			if (endScene) {
				GUIManager.TurnOffLastHighlight();
				if (Static.instance.sManager is BattleSManager) {
					(Static.instance.sManager as BattleSManager).BattleFinal(true);
				}
				else if (Static.instance.sManager is ExploreSManager) {
					(Static.instance.sManager as ExploreSManager).EndScene();
				}
			}
			else {
				// Marks the scenario finished, which makes forceEnd return early.
				currentStep = Int32.MaxValue;
			}
		}
		else if (subsceneEnd != null) {
			// A defTutor subscript loads DefenseScene instead of marking its line complete and
			// calling subsceneEnd.
			if (ttrLine == TutorialLines.defTutor) {
				SceneParam param = new SceneParam();
				param.sceneName = "DefenseScene";
				Static.instance.LoadScene(param);
			}
			else {
				PPlayer.tutorialComplete[ttrLine] = true;
				subsceneEnd();
			}
		}
		else if (infinite && gameObject.activeInHierarchy) {
			// An infinite side script restarts from its first step once its last step ends.
			loadScene(-256);
		}
	}

	public void loadScene() {
		loadScene(currentStep);
	}

	public void loadScene(int id) {
		// Reading gameObject throws when this component's native object no longer exists. The
		// stale component is then unregistered and destroyed.
		try {
			bool missing = gameObject == null;
		}
		catch {
			Debug.LogError("Static.instance was not properly cleaned during scene reload! Collecting garbage.");
			if (Static.instance.sScenario == this) {
				Static.instance.sScenario = null;
			}
			Destroy(this);
			return;
		}
		if (ids.Count == 0) return;
		// A negative id starts from the first step. Otherwise earlier SceneAction steps with
		// performOnLoad replay in order. When resuming through loadScene(), currentStep still
		// equals the resume id, so each replayed step counts as non-current and its imDone
		// advances nothing.
		if (id < 0) {
			id = ids[0];
		}
		else {
			for (int i = 0; i < ids.Count && id != ids[i]; i++) {
				SceneAction step = (SceneAction)getByID(ids[i], typeof(SceneAction));
				if (step != null && step.performOnLoad) {
					step.parent = this;
					step.play();
				}
			}
		}
		// An id missing from ids replays every performOnLoad step, and init then returns on the
		// null step.
		init(getByID(id));
	}

	public void init(SceneBasic step) {
		try {
			if (step == null || !gameObject.activeInHierarchy) return;
		}
		catch {
			Debug.LogError("Static.instance was not properly cleaned during scene reload! Collecting garbage.");
			if (Static.instance.sScenario == this) {
				Static.instance.sScenario = null;
			}
			Destroy(this);
			return;
		}
		// parent and currentStep are set before any trigger is armed, so the step's play and
		// imDone treat it as current.
		step.parent = this;
		currentStep = step.id;
		// A side script marks its tutorial line complete as soon as it reaches mainStep, before
		// that step plays.
		if (sideScript && ttrLine != TutorialLines.none && mainStep == currentStep) {
			PPlayer.tutorialComplete[ttrLine] = true;
		}
		// Removes the previous step's non-sleeper triggers and cancels a pending timeSkip delay.
		if (clearTriggers != null) clearTriggers();
		StopAllCoroutines();
		if (step.triggers.Count == 0) {
			step.play();
		}
		for (int i = 0; i < step.triggers.Count; i++) {
			if (step.triggers[i].type == TriggerType.none) {
				GUIManager.instance.SetDialogTapListener(step.play);
			}
			else if (step.triggers[i].type == TriggerType.unitPos) {
				DistanceTrigger trigger = step.triggers[i].target.AddComponent<DistanceTrigger>();
				trigger.distance = step.triggers[i].trigValue;
				trigger.walker = step.triggers[i].main.transform;
				trigger.walkerInRadius += step.play;
				trigger.sleeper = step.triggers[i].sleeper;
				clearTriggers += trigger.killTrigger;
			}
			else if (step.triggers[i].type == TriggerType.unitHP) {
				DamageTrigger trigger = step.triggers[i].target.AddComponent<DamageTrigger>();
				trigger.HPPercent = step.triggers[i].trigValue;
				trigger.damagedEnough += step.play;
				trigger.sleeper = step.triggers[i].sleeper;
				clearTriggers += trigger.killTrigger;
				// The trigger's target needs a DamageDealer, whose HP changes feed the trigger.
				step.triggers[i].target.GetComponent<DamageDealer>().onHpChanged += trigger.tryTrigger;
			}
			else if (step.triggers[i].type == TriggerType.objectUse) {
				Loot loot = step.triggers[i].target.GetComponent<Loot>();
				if (loot != null) {
					// Loot already looted or an altar already on plays the step at once, since no
					// later tap is awaited.
					if (loot.isLooted) {
						step.play();
					}
					else {
						loot.tapped += step.play;
					}
				}
				else {
					Altar altar = step.triggers[i].target.GetComponent<Altar>();
					if (altar != null) {
						if (altar.state == AltarState.on) {
							step.play();
						}
						else {
							altar.tapped += step.play;
						}
					}
				}
			}
			else if (step.triggers[i].type == TriggerType.timeSkip) {
				// Delays play by trigValue seconds and leaves the loop, so triggers listed after
				// it are not armed.
				StartCoroutine(delayInit(step.triggers[i].trigValue, step));
				return;
			}
			else if (step.triggers[i].type == TriggerType.faceButton) {
				GUIManager.ButtonToggleHighlight(step.triggers[i].button, step.play);
			}
			else if (step.triggers[i].type == TriggerType.buildingTap) {
				GUIManager.BuildingToggleHighlight(step.triggers[i].buildingID, step.play);
			}
			else if (step.triggers[i].type == TriggerType.buildingBuild) {
				// Resolves to the play(PBuilding) overload, which checks each built building
				// against the trigger.
				Production.onBuildingUpgradeDone += step.play;
			}
		}
	}

	/// <summary>
	/// Skips to the last step: the current step's hooks are removed and the last one plays
	/// directly, so its imDone reaches the end of the sequence.
	/// </summary>
	public void forceEnd() {
		if (currentStep == Int32.MaxValue) return;
		getByID(currentStep).undoTriggers();
		currentStep = ids[ids.Count - 1];
		getByID(currentStep).parent = this;
		getByID(currentStep).play();
	}

	private System.Collections.IEnumerator delayInit(float delay, SceneBasic step) {
		yield return new WaitForSeconds(delay);
		step.play();
	}
}
