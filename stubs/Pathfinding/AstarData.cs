// Stand-in for the A* Pathfinding Project: the graphs that an AstarPath holds and their collision
// settings.
using System;
using UnityEngine;

namespace Pathfinding
{
	/// <summary>The graphs of an AstarPath; by default the one grid graph that the game uses.</summary>
	[Serializable]
	public class AstarData
	{
		public NavGraph[] graphs = { new GridGraph() };

		/// <summary>The first grid graph among the graphs, or null.</summary>
		public GridGraph gridGraph
		{
			get
			{
				if(graphs == null)
					return null;
				foreach(NavGraph graph in graphs)
				{
					if(graph is GridGraph)
						return (GridGraph)graph;
				}
				return null;
			}
		}
	}

	[Serializable]
	public abstract class NavGraph
	{
		/// <summary>The AstarPath that holds this graph; set when it wakes and when it scans.</summary>
		[NonSerialized] public AstarPath active;

		internal NavGraph()
		{
		}
	}

	/// <summary>
	/// What a scan reads from the colliders: the ones on heightMask give the ground under a node, the
	/// ones on mask stand on the ground and block it.
	/// </summary>
	[Serializable]
	public class GraphCollision
	{
		public LayerMask heightMask = -1;
		public LayerMask mask = 0;
	}
}
