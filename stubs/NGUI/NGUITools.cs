// Stand-in for the NGUI library: NGUITools, the helpers that the game calls.
using UnityEngine;

public static class NGUITools
{
	/// <summary>
	/// Activates or deactivates the object. As NGUI does for objects made before nested activation,
	/// activating an object whose children are all inactive activates them too, and so on down.
	/// </summary>
	public static void SetActive(GameObject go, bool state)
	{
		if(go == null)
			return;
		if(state)
			Activate(go.transform);
		else
			go.SetActive(false);
	}

	static void Activate(Transform t)
	{
		t.gameObject.SetActive(true);
		foreach(Transform child in t)
		{
			if(child.gameObject.activeSelf)
				return;
		}
		foreach(Transform child in t)
			Activate(child);
	}

	/// <summary>The first enabled camera of an active object that draws the layer, or null.</summary>
	public static Camera FindCameraForLayer(int layer)
	{
		int bit = 1 << layer;
		foreach(Camera cam in Object.FindObjectsOfType(typeof(Camera)))
		{
			if(cam.enabled && (cam.cullingMask & bit) != 0)
				return cam;
		}
		return null;
	}
}
