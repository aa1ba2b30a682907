/*
 * Gives the builder a point just outside a two-unit block, at the middle of each end across x,
 * across z, or both for a corner. It returns the nearest point or, with close false, the farthest.
 */
using UnityEngine;
using System.Collections.Generic;

public class BridgeBlock : MonoBehaviour
{
	public enum BridgeBlockType
	{
		x,
		z,
		corner
	}
	
	public BridgeBlockType type;

    public Vector3 getPoint(Vector3 currentPos, bool close = true)
    {
        List<Vector3> points = new List<Vector3>();
        if (type != BridgeBlockType.z)
        {
            points.Add(transform.position + new Vector3(-0.15f, 0, 1));
            points.Add(transform.position + new Vector3(2.15f, 0, 1));
        }
        if (type != BridgeBlockType.x)
        {
            points.Add(transform.position + new Vector3(1, 0, -0.15f));
            points.Add(transform.position + new Vector3(1, 0, 2.15f));
        }
        int posIndex = 0;
        float fDist = Vector3.Distance(currentPos, points[0]);
        for (int i = 1; i < points.Count; i++)
        {
            float fNewDist = Vector3.Distance(currentPos, points[i]);
            // Example: for a block of type x at the origin and a worker at (5,0,1), the distances
            // are 5.15 and 2.85. That gives (2.15,0,1) when close and (-0.15,0,1) otherwise.
            if (close == (fNewDist < fDist))
            {
                fDist = fNewDist;
                posIndex = i;
            }
        }

        return points[posIndex];
    }
}
