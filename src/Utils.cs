using UnityEngine;
using System.Collections.Generic;
using Pathfinding;
using Pathfinding.Util;

/// <summary>
/// Grid stamping for units and buildings, and the swap of a unit's visual model.
/// </summary>
public static class Utils
{
	/// <summary>
	/// Sets walkability, penalty and owner on every grid node inside the bounds; a null owner
	/// clears the nodes' unit.
	/// </summary>
	public static void ApplyNavArea(Bounds bounds, bool walkable, int penalty, Unit owner = null)
	{
		List<GraphNode> nodes = AstarPath.active.astarData.gridGraph.GetNodesInArea(bounds);
		foreach(GraphNode node in nodes)
		{
			node.Walkable = walkable;
			node.Penalty = (uint)Mathf.Max(0, penalty);
			node.unit = owner;
		}
		ListPool<GraphNode>.Release(nodes);
	}

	/// <summary>
	/// Marks the nodes inside the bounds as the owner's. Returns true when another unit already
	/// held one of them, so two owners overlap there.
	/// </summary>
	public static bool ApplyNavArea(Bounds bounds, Unit owner)
	{
		bool overlap = false;
		List<GraphNode> nodes = AstarPath.active.astarData.gridGraph.GetNodesInArea(bounds);
		foreach(GraphNode node in nodes)
		{
			if(node.unit != null && node.unit != owner)
				overlap = true;
			node.unit = owner;
		}
		ListPool<GraphNode>.Release(nodes);
		return overlap;
	}

	/// <summary>
	/// Gives dst the look of the visual prefab: the children that hold no script are replaced by
	/// copies of the prefab's children, and the sprite, animator and collider of the root take the
	/// prefab's settings. Children with scripts, such as a scaffold, stay.
	/// </summary>
	public static void copyObjects(GameObject dst, GameObject srcPrefab)
	{
		foreach(Transform child in dst.transform)
		{
			if(child.GetComponent<MonoBehaviour>() == null)
				Object.DestroyImmediate(child.gameObject);
		}
		foreach(Transform child in srcPrefab.transform)
		{
			Transform copy = ((GameObject)Object.Instantiate(child.gameObject)).transform;
			copy.name = child.name;
			copy.parent = dst.transform;
			copy.localPosition = child.localPosition;
			copy.localRotation = child.localRotation;
			copy.localScale = child.localScale;
		}

		SpriteRenderer srcSprite = srcPrefab.GetComponent<SpriteRenderer>(), dstSprite = dst.GetComponent<SpriteRenderer>();
		if(srcSprite != null && dstSprite != null)
		{
			dstSprite.sprite = srcSprite.sprite;
			dstSprite.color = srcSprite.color;
		}
		Animator srcAnimator = srcPrefab.GetComponent<Animator>(), dstAnimator = dst.GetComponent<Animator>();
		if(srcAnimator != null && dstAnimator != null)
			dstAnimator.runtimeAnimatorController = srcAnimator.runtimeAnimatorController;
		BoxCollider srcBox = srcPrefab.GetComponent<BoxCollider>(), dstBox = dst.GetComponent<BoxCollider>();
		if(srcBox != null && dstBox != null)
		{
			dstBox.center = srcBox.center;
			dstBox.size = srcBox.size;
		}
	}
}
