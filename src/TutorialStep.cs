/*
 * Tutorial step that shows its dialog through SceneTalk, highlights a region around tapMarker and
 * waits for a click on it. With a faceButton trigger for None or Barrack, a barracks spawn also
 * finishes the step. imDone removes both hooks before the normal finish.
 */
using UnityEngine;
using System;

[Serializable]
public class TutorialStep : SceneTalk {
	public Transform tapMarker;
	public Vector2 markerSize;
	public override void play() {
		base.play();
		HighLighting.setRegion(tapMarker.position, markerSize);
		if (waitForIt) {
			GUIManager.instance.SetDialogTapListener(GUIManager.instance.HideDialogMenu);
			Static.instance.uManager.playAllUnits();
			HighLighting.OnClick = imDone;
			// Only the first matching faceButton trigger subscribes, which pairs with the single
			// unsubscribe in imDone.
			for (int i = 0; i < triggers.Count; i++) {
				if (triggers[i].type == TriggerType.faceButton) {
					if (triggers[i].button == GUIManager.TutorialButton.None || triggers[i].button == GUIManager.TutorialButton.Barrack) {
						Spawner.onBarracksSpawn += imDone;
						Static.instance.MainCamera.target = tapMarker;
						break;
					}
				}
			}
		}
		else {
			imDone();
		}
	}
	public override void imDone() {
		HighLighting.turnOff();
		for (int i = 0; i < triggers.Count; i++) {
			if (triggers[i].type == TriggerType.faceButton) {
				if (triggers[i].button == GUIManager.TutorialButton.None || triggers[i].button == GUIManager.TutorialButton.Barrack) {
					Spawner.onBarracksSpawn -= imDone;
					break;
				}
			}
		}
		base.imDone();
	}
}
