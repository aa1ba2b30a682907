using UnityEngine;

/// <summary>
/// Tutorial overlay that darkens the screen around one region. A tap on the region calls the
/// static OnClick handler.
/// </summary>
public class HighLighting : MonoBehaviour
{
	public delegate void EventHandler();

	public static EventHandler OnClick;

	private static HighLighting instance;

	[SerializeField] private GameObject	overlay;
	[SerializeField] private UIWidget	region;		// The lit region; its button takes the tap.

	void Awake()
	{
		instance = this;
		region.GetComponent<UIButton>().onClick.Add(new EventDelegate(this, "RegionTap"));
		NGUITools.SetActive(overlay, false);
	}

	void OnDestroy()
	{
		instance = null;
	}

	/// <summary>
	/// Shows the overlay with its region over the world point, at the size in GUI pixels.
	/// </summary>
	public static void setRegion(Vector3 worldPos, Vector2 size)
	{
		Vector3 pos = Camera.main.WorldToViewportPoint(worldPos);
		pos = GUIManager.guiCamera.ViewportToWorldPoint(pos);
		pos.z = 0;

		NGUITools.SetActive(instance.overlay, true);
		instance.region.transform.position = pos;
		instance.region.width = (int)size.x;
		instance.region.height = (int)size.y;
	}

	/// <summary>
	/// Hides the overlay and drops the handler.
	/// </summary>
	public static void turnOff()
	{
		OnClick = null;
		NGUITools.SetActive(instance.overlay, false);
	}

	private void RegionTap()
	{
		if (OnClick != null)
			OnClick();
	}
}
