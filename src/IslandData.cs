/*
 * Generation record for an island: tile type, prefab and size.
 */
using UnityEngine;

public class IslandData: GenUnitData {

	public enum TileType
	{
		Default,
		Ice
	}
	public TileType type;

	public GameObject prefab;
	public int size;
}
