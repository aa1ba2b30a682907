/*
 * Checks pooled ghosts. A ghost spawned from the combat pool is active and takes the isometric x
 * rotation instead of the rotation passed in. Within four seconds it deactivates itself, and the
 * next spawn hands back the same Transform, active again.
 */
using UnityEngine;
using Xunit;

public class PoolTests : Scene
{
	[Fact]
	public void AGhostExpiresBackToItsPoolAndIsReused()
	{
		StartGame();
		Transform ghost = PoolManager.Pools[Hash.combatPool].Spawn(Hash.ghostPrefab, new Vector3(1f, 0f, 1f), Quaternion.identity);
		Assert.True(ghost.gameObject.activeInHierarchy);
		Assert.Equal(Hash.isometricRotation.x, ghost.rotation.x);
		Engine.Run(4f);
		Assert.False(ghost.gameObject.activeSelf);
		Assert.Same(ghost, PoolManager.Pools[Hash.combatPool].Spawn(Hash.ghostPrefab, Vector3.zero, Quaternion.identity));
		Assert.True(ghost.gameObject.activeSelf);
	}
}
