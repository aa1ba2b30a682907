/*
 * Base for scenario steps: it holds the step id, the input triggers and the flags, plus the start
 * and finish logic every step type shares. play pauses units for blocking steps and removes the
 * trigger hooks. imDone resumes play on a subFinal step and returns control to the owning
 * SceneScenario through stepEnded.
 */
using UnityEngine;
using System;
using System.Collections.Generic;	

[Serializable]
public class SceneBasic {
	public int id;
	public List<ScenarioTrigger> triggers;
	public bool subFinal;
	[NonSerialized]
	public SceneScenario parent;
	public bool waitForIt = true;
	public virtual void play(int dummy) {
		play();
	}
	/// <summary>
	/// Building callbacks fire for any building; only the matching one unsubscribes the handler,
	/// clears the highlight and plays the step.
	/// </summary>
	public virtual void play(PBuilding building) {
		if (triggers != null) {
			foreach (ScenarioTrigger trigger in triggers) {
				if (trigger.type == TriggerType.buildingBuild &&
					(int)trigger.buildingID == building.data.getID()) {
					Production.onBuildingUpgradeDone -= play;
					GUIManager.BuildingToggleHighlight(ID.None);
					play();
					return;
				}
			}
		}
	}
	public virtual void play() {
		// Units stop for any negative id, or for the current step of a blocking scenario outside
		// the city.
		if (id < 0 || (parent != null && !parent.nonStop && id == parent.currentStep &&
				!(Static.instance.uManager is CityUManager))) {
			Static.instance.uManager.stopAllUnits();
		}
		undoTriggers();
	}

	/// <summary>
	/// Expects triggers to be non-null. It removes the highlights and loot or altar tap
	/// subscriptions that init set up for this step.
	/// </summary>
	public void undoTriggers() {
		for (int i = 0; i < triggers.Count; i++) {
			if (triggers[i].type == TriggerType.faceButton) {
				GUIManager.TurnOffLastHighlight();
			}
			else if (triggers[i].type == TriggerType.buildingTap) {
				GUIManager.BuildingToggleHighlight(ID.None);
			}
			else if (triggers[i].type == TriggerType.objectUse) {
				Loot loot = triggers[i].target.GetComponent<Loot>();
				if (loot != null) {
					loot.tapped -= play;
				}
				Altar altar = triggers[i].target.GetComponent<Altar>();
				if (altar != null) {
					altar.tapped -= play;
				}
			}
		}
	}

	public virtual void imDone() {
		Static.instance.MainCamera.clickableObject = null;
		// A subFinal step ends a blocking section. The dialog hides, units resume, and the camera
		// returns to the hero marker in explore mode or stops following otherwise.
		if (subFinal) {
			if (parent == null || !parent.nonStop) {
				GUIManager.instance.HideDialogMenu();
				Static.instance.uManager.playAllUnits();
				if (Static.instance.sManager is ExploreSManager) {
					Static.instance.MainCamera.target = (Static.instance.sManager as ExploreSManager).mainHeroMarker;
				}
				else if (Static.instance.MainCamera.target != null) {
					Static.instance.MainCamera.target = null;
				}
			}
		}
		// stepEnded ignores ids that are not current, so replayed steps advance nothing.
		if (parent != null) {
			parent.stepEnded(id);
		}
	}
}
