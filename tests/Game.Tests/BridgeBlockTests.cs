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

	[Fact]
	public void InstantiatedBlockIsAnIndependentCopyUntilDestroyed()
	{
		GameObject prefab = Engine.RegisterPrefab("Bridge", root =>
		{
			var child = new GameObject("Block");
			child.transform.parent = root.transform;
			child.transform.localPosition = new Vector3(2f, 0f, 0f);
			child.AddComponent<BridgeBlock>().type = BridgeBlock.BridgeBlockType.z;
		});
		Start(() => { });
		var bridge = (GameObject)Object.Instantiate(prefab, new Vector3(5f, 0f, 5f), Quaternion.identity);
		BridgeBlock copy = bridge.GetComponentInChildren<BridgeBlock>();
		Assert.Equal(BridgeBlock.BridgeBlockType.z, copy.type);
		Assert.NotSame(prefab.GetComponentsInChildren<BridgeBlock>(true)[0], copy);
		Assert.Equal(new Vector3(8f, 0f, 4.85f), copy.getPoint(new Vector3(8f, 0f, 0f)));

		Object.Destroy(bridge);
		Assert.True(copy);
		Engine.Step();
		Assert.True(copy == null);
	}
}
