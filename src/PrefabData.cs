/*
 * Data record holding a single prefab.
 */
using UnityEngine;

public class PrefabData: Data
{
	public GameObject prefab;
}
