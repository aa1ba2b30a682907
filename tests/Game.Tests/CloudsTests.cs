/*
 * Checks the Clouds component. Six clouds appear only after the first frame, each with one of the
 * given sprites and its own sorting order near -3000 divided by its x scale. Moving the parent
 * shifts each cloud back in local x.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class CloudsTests : Scene
{
	[Fact]
	public void CloudsSpreadOnStartAndDriftWithTheCamera()
	{
		Clouds clouds = null;
		// At 32 pixels per unit, these sprites are 2 by 1 and 1 by 1 units.
		Sprite[] sprites = { Sprite.Create(new Rect(0, 0, 64, 32), new Vector2(0.5f, 0.5f), 32), Sprite.Create(new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f), 32) };
		Start(() =>
		{
			clouds = new GameObject("Camera").AddComponent<Clouds>();
			clouds.cloudCount = 6;
			clouds.Sprites = sprites;
		});
		Assert.Equal(0, clouds.transform.childCount);
		Engine.Step();

		var renderers = clouds.GetComponentsInChildren<SpriteRenderer>();
		Assert.Equal(6, renderers.Length);
		Assert.All(renderers, r => Assert.Contains(r.sprite, sprites));
		Assert.Equal(6, renderers.Select(r => r.sortingOrder).Distinct().Count());
		Assert.All(renderers, r => Assert.Equal(-10 * 300f / r.transform.localScale.x, r.sortingOrder, 1f));

		var before = renderers.Select(r => r.transform.localPosition).ToArray();
		clouds.transform.position = new Vector3(1f, 0f, 0f);
		Engine.Step();
		for(int i = 0; i < renderers.Length; i++)
		{
			float x = before[i].x - renderers[i].transform.localScale.x / 2f;
			// Each cloud moves back by half its x scale and wraps into -9..9 by 18. For example, a
			// cloud of scale 4 at x = -8 moves to -10 and wraps to 8.
			x = x > 9f ? x - 18f : x < -9f ? x + 18f : x;
			Vector3 now = renderers[i].transform.localPosition;
			Assert.Equal(x, now.x, 3);
			Assert.Equal(-10f, now.z);
		}
	}
}
