using UnityEngine;
using System.Collections;

/// <summary>
/// Number that rises from a world point and fades out, as for healing or collected resources, then
/// hands itself to onDone.
/// </summary>
public class FloatingNumber : FloatingElement
{
	public delegate void EventHandler(FloatingElement element);

	[SerializeField] private UILabel	label;
	[SerializeField] private float		duration = 1f;		// Seconds from showing to pooling.
	[SerializeField] private float		rise = 1f;			// World units risen in that time.

	private Vector3 worldPosition;

	public void SetNumber(int num, Color color, Vector3 pos, EventHandler onDone)
	{
		label.text = "+" + num;
		label.color = color;
		worldPosition = pos;
		offset = Vector3.zero;
		StartCoroutine(RiseRoutine(onDone));
	}

	/// <summary>
	/// As the base, with the world point in place of a target.
	/// </summary>
	protected override void WorldSpaceUpdate()
	{
		transform.localScale = Vector3.one * Mathf.Lerp(0.5f, 1, GameCamera.scaleFactor);
		pos = Camera.main.WorldToViewportPoint(worldPosition + Vector3.up * 2 + offset);
		pos = GUIManager.guiCamera.ViewportToWorldPoint(pos);
		pos.z = 0;
		transform.position = pos;
	}

	private IEnumerator RiseRoutine(EventHandler onDone)
	{
		Color color = label.color;
		for (float t = 0; t < duration; t += Time.deltaTime)
		{
			offset = Vector3.up * rise * t / duration;
			color.a = 1 - t / duration;
			label.color = color;
			yield return null;
		}
		onDone(this);
	}
}
