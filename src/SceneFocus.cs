/*
 * Points the camera at target and finishes the step immediately.
 */
using UnityEngine;
using System;

[Serializable]
public class SceneFocus : SceneBasic {
	public Transform target;
	public override void play() {
		base.play();
		Static.instance.MainCamera.target = target;
		imDone();
	}
}
