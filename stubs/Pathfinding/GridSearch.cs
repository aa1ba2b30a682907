// Stand-in for the A* Pathfinding Project: the A* search over the walkable nodes of a grid.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
	/// <summary>
	/// One search over a grid: eight ways from each node, a diagonal step only where both nodes
	/// beside it can be walked (no corner is cut), and each step costs its length plus the
	/// penalty of the node it enters.
	/// </summary>
	internal sealed class GridSearch
	{
		static readonly int[] stepX = { 0, -1, 1, 0, -1, 1, -1, 1 };
		static readonly int[] stepZ = { -1, 0, 0, 1, -1, -1, 1, 1 };

		readonly GridLayout layout;
		readonly long[] cost;
		readonly int[] parent;
		readonly bool[] closed;

		internal GridSearch(GridLayout layout)
		{
			this.layout = layout;
			int count = layout.nodes.Length;
			cost = new long[count];
			parent = new int[count];
			closed = new bool[count];
			for(int i = 0; i < count; i++)
			{
				cost[i] = long.MaxValue;
				parent[i] = -1;
			}
		}

		/// <summary>
		/// Takes the nodes in order of cost (plus the straight-line estimate to aim, when given)
		/// until one is a goal, which it returns; null when every node reachable from start has
		/// been taken and none is.
		/// </summary>
		internal GridNode Run(GridNode start, Func<GridNode, bool> isGoal, GridNode aim)
		{
			var open = new PriorityQueue<int, long>();
			cost[start.index] = 0;
			open.Enqueue(start.index, Estimate(start, aim));
			while(open.TryDequeue(out int index, out long _))
			{
				if(closed[index])
					continue;
				closed[index] = true;
				GridNode node = layout.nodes[index];
				if(isGoal(node))
					return node;
				for(int k = 0; k < 8; k++)
				{
					GridNode next = layout.At(node.x + stepX[k], node.z + stepZ[k]);
					if(next == null || !next.Walkable || closed[next.index])
						continue;
					bool diagonal = k >= 4;
					if(diagonal && !(IsWalkable(node.x + stepX[k], node.z) && IsWalkable(node.x, node.z + stepZ[k])))
						continue;
					long c = cost[index] + (diagonal ? layout.diagonalCost : layout.straightCost) + next.Penalty;
					if(c < cost[next.index])
					{
						cost[next.index] = c;
						parent[next.index] = index;
						open.Enqueue(next.index, c + Estimate(next, aim));
					}
				}
			}
			return null;
		}

		bool IsWalkable(int x, int z)
		{
			GridNode node = layout.At(x, z);
			return node != null && node.Walkable;
		}

		/// <summary>The cost of the way to aim with no obstacle and no penalty: never more than the real one.</summary>
		long Estimate(GridNode node, GridNode aim)
		{
			if(aim == null)
				return 0;
			long dx = Math.Abs(node.x - aim.x), dz = Math.Abs(node.z - aim.z);
			long diagonal = Math.Min(dx, dz), straight = Math.Max(dx, dz) - diagonal;
			return diagonal * layout.diagonalCost + straight * layout.straightCost;
		}

		/// <summary>Of the nodes that the search took, the one nearest the point in x and z; the cheaper one on a tie.</summary>
		internal GridNode NearestTaken(Vector3 point)
		{
			long px = Int3.ToFixed(point.x), pz = Int3.ToFixed(point.z);
			GridNode best = null;
			long bestDistance = long.MaxValue;
			foreach(GridNode node in layout.nodes)
			{
				if(!closed[node.index])
					continue;
				long dx = node.position.x - px, dz = node.position.z - pz;
				long distance = dx * dx + dz * dz;
				if(distance < bestDistance || distance == bestDistance && cost[node.index] < cost[best.index])
				{
					best = node;
					bestDistance = distance;
				}
			}
			return best;
		}

		/// <summary>The nodes of the way found to end, from the start.</summary>
		internal List<GridNode> Trace(GridNode end)
		{
			var way = new List<GridNode>();
			for(int i = end.index; i >= 0; i = parent[i])
				way.Add(layout.nodes[i]);
			way.Reverse();
			return way;
		}
	}
}
