/*
 * Generation record linking a UnitData to a story-level vector.
 */
using UnityEngine;

public class GenDefenderData : GenUnitData {

	public Vector2 storyLevel;
	public UnitData data;
}
