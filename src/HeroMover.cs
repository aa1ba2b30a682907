using UnityEngine;

/// <summary>
/// Tap-to-move control of the explore hero, added to the camera: a tap on ground, edge or water
/// that no object took sends the hero there.
/// </summary>
public class HeroMover : MonoBehaviour
{
	public Hero hero;

	private static int blockedFrame = -1;
	private GameCamera gameCamera;

	/// <summary>
	/// A tap that an object took in this frame does not move the hero.
	/// </summary>
	public static void BlockControl()
	{
		blockedFrame = Time.frameCount;
	}

	private void OnEnable()
	{
		gameCamera = GetComponent<GameCamera>();
		gameCamera.onClick += OnClick;
	}

	private void OnDisable()
	{
		gameCamera.onClick -= OnClick;
	}

	private void OnClick()
	{
		if (blockedFrame == Time.frameCount)
		{
			return;
		}

		Ray ray = camera.ScreenPointToRay(Input.mousePosition);
		RaycastHit hit;
		if (Physics.Raycast(ray, out hit, 500, LayersManager.moveClickMask))
		{
			hero.MoveToPoint(hit.point);
		}
	}
}
