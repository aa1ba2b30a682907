/*
 * Generation record for decor: group name, unlock vector, prefabs, size, side and tags.
 */
using UnityEngine;

public class GenDecorData: GenUnitData
{
	public string groupName;
	public Vector2 unlock;
	public GameObject[] prefab;

	public int size;
	public int side;
	public EnumDictionary tags;
}
