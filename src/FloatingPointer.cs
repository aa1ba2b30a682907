using UnityEngine;

/// <summary>
/// Tutorial arrow that points at a building or a button. Its sprite points down unturned.
/// </summary>
public class FloatingPointer : FloatingElement
{
	public UI2DSprite sprite;

	public void TurnDown()
	{
		Turn(0);
	}

	public void TurnLeft()
	{
		Turn(-90);
	}

	public void TurnRight()
	{
		Turn(90);
	}

	private void Turn(float angle)
	{
		sprite.transform.localEulerAngles = new Vector3(0, 0, angle);
	}
}
