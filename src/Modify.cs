using UnityEngine;
using System.Collections.Generic;
using Pathfinding;

/// <summary>
/// Post-processing of found paths, in place on their vectorPath.
/// </summary>
public static class Modify
{
	/// <summary>
	/// Keeps the turning points: a point in a straight run between its neighbours is dropped.
	/// </summary>
	public static void Funnel(Path p)
	{
		List<Vector3> path = p.vectorPath;
		for(int i = path.Count - 2; i > 0; i--)
		{
			Vector3 a = path[i] - path[i - 1], b = path[i + 1] - path[i];
			if(Vector3.Cross(a, b).sqrMagnitude < 1e-6f && Vector3.Dot(a, b) > 0f)
				path.RemoveAt(i);
		}
	}

	/// <summary>
	/// Cuts each corner once: a turning point is replaced by two points a quarter of the way
	/// along its two legs. The ends stay where they are.
	/// </summary>
	public static void Smooth(Path p)
	{
		Funnel(p);
		List<Vector3> path = p.vectorPath;
		if(path.Count < 3)
			return;
		var smooth = new List<Vector3> { path[0] };
		for(int i = 1; i < path.Count - 1; i++)
		{
			smooth.Add(Vector3.Lerp(path[i], path[i - 1], 0.25f));
			smooth.Add(Vector3.Lerp(path[i], path[i + 1], 0.25f));
		}
		smooth.Add(path[path.Count - 1]);
		path.Clear();
		path.AddRange(smooth);
	}
}
