/*
 * Component exposing an effect value and type, with private flags and mask.
 */
using UnityEngine;

public class EffectData :MonoBehaviour {
	
	public float value;
	public EffectType type;

	bool stayOnGround;
	bool stayOnUnit;
	bool enemy;

	int mask;
}
