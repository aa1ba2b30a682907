using UnityEngine;

/// <summary>
/// Highlight under the island of the selected building, taken from the particles pool and put back
/// when hidden.
/// </summary>
public class IslandHighlight : SpawnableProp
{
	/// <summary>
	/// Spawns a highlight on the island; as the island's child it follows the island when dragged.
	/// </summary>
	public static IslandHighlight Spawn (Transform islandParent)
	{
		Transform t = PoolManager.Pools[Hash.particlesPool].Spawn (Hash.islandHighlightPrefab, islandParent.position, Quaternion.identity);
		t.parent = islandParent;
		return t.GetComponent<IslandHighlight> ();
	}

	public void Hide ()
	{
		Despawn ();
	}
}
