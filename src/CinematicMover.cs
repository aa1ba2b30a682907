using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Walks a unit to a point in a scripted scene along the path that the unit has asked for, and
/// reports the arrival. The unit's own logic stays off on the way; a sleeper keeps it off after
/// arriving. The mover removes itself when done.
/// </summary>
public class CinematicMover : MonoBehaviour
{
	public delegate void EventHandler();

	public Attacker unit;
	public bool sleeper;
	public Vector3 target;
	public EventHandler unitReached;

	private List<Vector3> path;
	private int point;

	/// <summary>
	/// Follows unit.movePath, which the unit's path callback replaces, from its second point as
	/// the unit does; past its end it walks straight to the target.
	/// </summary>
	private void Update()
	{
		unit.enabled = false;

		if (unit.movePath != path)
		{
			path = unit.movePath;
			point = path.Count > 1 ? 1 : path.Count;
		}

		Vector3 next = point < path.Count ? path[point] : target;
		if ((unit.transform.position - next).sqrMagnitude > 0.01f)
		{
			unit.MoveTo(next);
			return;
		}

		if (point < path.Count)
		{
			point++;
			unit.CheckAnimDirection(point < path.Count ? path[point] : target);
			return;
		}

		unit.changeAnim(Mover.anim.stay);
		unit.enabled = !sleeper;
		Destroy(this);
		if (unitReached != null)
		{
			unitReached();
		}
	}
}
