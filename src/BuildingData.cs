/*
 * Building record that adds island size and footprint size to UnitData.
 */
using UnityEngine;

public class BuildingData: UnitData {
	public int islandSize;
	public int size;
}
