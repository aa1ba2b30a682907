using System.Collections;
using UnityEngine;

/// <summary>
/// Look and sound settings of a unit or building prefab: the attack sound, the hit flash, the
/// default sprite material and the sprites of its states.
/// </summary>
public class UnitComponent : MonoBehaviour
{
	public bool hasAttackSound;
	[SerializeField]
	private string _attackClipName;
	public Color flashColor = Color.red;
	public float flashTime = 0.1f;
	/// <summary>
	/// Sprite material used outside battle.
	/// </summary>
	public Material defaultMaterial;
	public Sprite[] sprites;

	private bool flashing;

	public string attackClipName
	{
		get { return _attackClipName; }
		set { _attackClipName = value; }
	}

	/// <summary>
	/// Tints every sprite for flashTime; a hit during a flash does not restart it.
	/// </summary>
	public void Flash()
	{
		if (!flashing)
		{
			StartCoroutine(FlashRoutine());
		}
	}

	private IEnumerator FlashRoutine()
	{
		flashing = true;
		SpriteRenderer[] renderers = GetComponentsInChildren<SpriteRenderer>();
		Color[] colors = new Color[renderers.Length];
		for (int i = 0; i < renderers.Length; i++)
		{
			colors[i] = renderers[i].color;
			renderers[i].color = flashColor;
		}
		yield return new WaitForSeconds(flashTime);
		for (int i = 0; i < renderers.Length; i++)
		{
			if (renderers[i] != null)
			{
				renderers[i].color = colors[i];
			}
		}
		flashing = false;
	}

	public void ToggleRendererToDefault()
	{
		foreach (SpriteRenderer sr in GetComponentsInChildren<SpriteRenderer>())
		{
			sr.material = defaultMaterial;
		}
	}
}
