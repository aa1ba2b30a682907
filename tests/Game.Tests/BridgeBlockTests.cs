/*
 * Checks BridgeBlock.getPoint for a block at (10,0,10). On the block's axis (x for type x, z for
 * types z and corner) the result lies at the edge 12.15 or 9.85: the one nearer the given point by
 * default, the other when false is passed. The cross coordinate becomes 11.
 */
using UnityEngine;
using Xunit;

public class BridgeBlockTests : Scene
{
	[Fact]
	public void WorkPointIsTheNearestOrFarthestEdgeOfTheBlock()
	{
		var block = new GameObject("Block").AddComponent<BridgeBlock>();
		block.transform.position = new Vector3(10f, 0f, 10f);
		block.type = BridgeBlock.BridgeBlockType.x;
		Assert.Equal(new Vector3(12.15f, 0f, 11f), block.getPoint(new Vector3(13f, 0f, 11f)));
		Assert.Equal(new Vector3(9.85f, 0f, 11f), block.getPoint(new Vector3(13f, 0f, 11f), false));
		block.type = BridgeBlock.BridgeBlockType.z;
		Assert.Equal(new Vector3(11f, 0f, 9.85f), block.getPoint(new Vector3(13f, 0f, 8f)));
		block.type = BridgeBlock.BridgeBlockType.corner;
		Assert.Equal(new Vector3(11f, 0f, 12.15f), block.getPoint(new Vector3(11f, 0f, 20f)));
		Assert.Equal(new Vector3(11f, 0f, 9.85f), block.getPoint(new Vector3(11f, 0f, 20f), false));
	}
}
