/*
 * Checks that LayersManager.Init builds its masks from the names in Engine.layerNames. Ground on
 * layer 8 and water on Unity's built-in layer 4 both take move clicks, and only water is in the
 * water mask.
 */
using UnityEngine;
using Xunit;

public class LayersTests : Scene
{
	[Fact]
	public void MasksFollowTheProjectLayers()
	{
		Engine.layerNames[8] = "ground";
		Engine.layerNames[9] = "edge";
		Engine.layerNames[10] = "Clickable";
		LayersManager.Init();
		var ground = new GameObject("ground") { layer = 8 };
		var water = new GameObject("water") { layer = 4 };
		Assert.True(LayersManager.IsInLayerMask(ground, LayersManager.moveClickMask));
		Assert.True(LayersManager.IsInLayerMask(water, LayersManager.moveClickMask));
		Assert.False(LayersManager.IsInLayerMask(ground, LayersManager.clickableMask));
		Assert.True(LayersManager.IsInLayerMask(water, LayersManager.waterMask));
	}

	[Fact]
	public void MissingLayerNameGivesTheSignBitThatMatchesNothing()
	{
		LayersManager.Init();
		var top = new GameObject("top") { layer = 31 };
		Assert.Equal(int.MinValue, LayersManager.groundMask.value);
		// Even an object on layer 31, whose bit int.MinValue stands for, is not matched.
		Assert.False(LayersManager.IsInLayerMask(top, LayersManager.groundMask));
	}
}
