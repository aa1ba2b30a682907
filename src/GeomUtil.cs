using UnityEngine;

public static class GeomUtil
{
	/// <summary>
	/// Offset from the centre of a footprint to a spot on the edge of the bounds that faces from.
	/// randomFactor (0..1) slides the spot along that edge, so attackers spread around a building.
	/// </summary>
	public static Vector3 GetDisplacedPoint(Vector3 from, Bounds target, float randomFactor)
	{
		Vector3 d = from - target.center;
		Vector3 e = target.extents;
		if(Mathf.Abs(d.x) * e.z > Mathf.Abs(d.z) * e.x)
			return new Vector3(d.x < 0f ? -e.x : e.x, 0f, Mathf.Lerp(-e.z, e.z, randomFactor));
		return new Vector3(Mathf.Lerp(-e.x, e.x, randomFactor), 0f, d.z < 0f ? -e.z : e.z);
	}
}
