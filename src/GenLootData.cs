/*
 * Generation record for loot: dropped resource, story-level vector and building.
 */
using UnityEngine;

public class GenLootData: GenUnitData {

	public ResourceType drop;
	public Vector2 storyLevel;
	public BuildingData building;
}
