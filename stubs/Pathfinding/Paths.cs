// Stand-in for the A* Pathfinding Project: path requests, worked out by AstarPath a frame after they
// are started, and handed back through their callback.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
	public delegate void OnPathDelegate(Path p);

	/// <summary>
	/// A request for a way over the grid. Once worked out, path holds the nodes from the start and
	/// vectorPath one point for each of them: the first is the exact start, the last the path's end
	/// point (one point, the end, when the way is a single node). When no way is found both are
	/// empty.
	/// </summary>
	public abstract class Path
	{
		public List<GraphNode> path = new List<GraphNode>();
		public List<Vector3> vectorPath = new List<Vector3>();

		internal OnPathDelegate callback;

		/// <summary>The frame in which it was started: it is worked out in a later one.</summary>
		internal int queuedFrame;

		internal Path()
		{
		}

		/// <summary>Finds the way on the graph, or leaves the lists empty.</summary>
		internal abstract void Calculate(GridGraph graph);

		/// <summary>Tells the one who asked; an exception in what it calls is logged, as for a message.</summary>
		internal virtual void Complete()
		{
			Call(callback);
		}

		internal void Call(OnPathDelegate action)
		{
			if(action == null)
				return;
			try
			{
				action(this);
			}
			catch(Exception e)
			{
				Debug.LogError(e.ToString());
			}
		}

		internal void Fail()
		{
			path.Clear();
			vectorPath.Clear();
		}

		internal void Fill(List<GridNode> way, Vector3 start, Vector3 end)
		{
			Fail();
			foreach(GridNode node in way)
			{
				path.Add(node);
				vectorPath.Add((Vector3)node.position);
			}
			if(vectorPath.Count > 1)
				vectorPath[0] = start;
			if(vectorPath.Count > 0)
				vectorPath[vectorPath.Count - 1] = end;
		}
	}

	/// <summary>
	/// A way from a start to an end point. The end is taken to the nearest walkable node (by x and
	/// z), and endPoint becomes that node's middle when it is not the node of the end's own cell.
	/// When that node cannot be reached, a plain path fails; a path constructed with cutShort stops
	/// instead at the reachable node nearest the end. A cutShort path whose end was moved so (it
	/// does not end in the end's own cell) calls redirect with the new endPoint, before its callback.
	/// </summary>
	public class ABPath : Path
	{
		internal Vector3 startPoint;
		public Vector3 endPoint;

		/// <summary>The game's change to the library: told where a cutShort path was moved to.</summary>
		public Action<Vector3> redirect;

		bool cutShort;
		bool redirected;

		internal ABPath()
		{
		}

		public static ABPath Construct(Vector3 start, Vector3 end, OnPathDelegate callback = null)
		{
			return Construct(start, end, callback, false);
		}

		/// <summary>The game's change to the library: with cutShort, an end that cannot be reached is moved, not failed.</summary>
		public static ABPath Construct(Vector3 start, Vector3 end, OnPathDelegate callback, bool cutShort)
		{
			return new ABPath { startPoint = start, endPoint = end, callback = callback, cutShort = cutShort };
		}

		internal override void Calculate(GridGraph graph)
		{
			Fail();
			redirected = false;
			GridNode startNode = graph.Nearest(startPoint, true);
			GridNode endNode = graph.Nearest(endPoint, true);
			if(startNode == null || endNode == null)
				return;
			var search = new GridSearch(startNode.layout);
			GridNode last = search.Run(startNode, node => node == endNode, endNode);
			if(last == null)
			{
				if(!cutShort)
					return;
				last = search.NearestTaken(endPoint);
			}
			bool inEndCell = graph.NodeUnder(endPoint) == last;
			redirected = cutShort && !inEndCell;
			if(!inEndCell)
				endPoint = (Vector3)last.position;
			Fill(search.Trace(last), startPoint, endPoint);
		}

		internal override void Complete()
		{
			if(redirected && redirect != null)
			{
				try
				{
					redirect(endPoint);
				}
				catch(Exception e)
				{
					Debug.LogError(e.ToString());
				}
			}
			base.Complete();
		}
	}

	/// <summary>
	/// A way from a start to the target that is cheapest to reach; chosenTarget is its index (-1
	/// when none can be reached) and path and vectorPath are the way to it, ending on the target
	/// itself when it stands in the last node's cell. Each target is taken to its nearest walkable
	/// node, as the end of an ABPath.
	/// </summary>
	public class MultiTargetPath : Path
	{
		/// <summary>
		/// Whether a way to every target is wanted. Only the chosen way is kept here, as the game
		/// reads no other, so it changes nothing.
		/// </summary>
		public bool pathsForAll = true;

		public int chosenTarget = -1;

		Vector3 startPoint;
		Vector3[] targetPoints;

		MultiTargetPath()
		{
		}

		/// <summary>The callbacks for each target are not supported (the game passes none).</summary>
		public static MultiTargetPath Construct(Vector3 start, Vector3[] targets, OnPathDelegate[] callbacks, OnPathDelegate callback = null)
		{
			if(targets == null)
				throw new ArgumentNullException("targets");
			if(callbacks != null)
				throw new NotSupportedException("The A* stand-in's MultiTargetPath has no callbacks for each target.");
			return new MultiTargetPath { startPoint = start, targetPoints = (Vector3[])targets.Clone(), callback = callback };
		}

		internal override void Calculate(GridGraph graph)
		{
			Fail();
			chosenTarget = -1;
			GridNode startNode = graph.Nearest(startPoint, true);
			if(startNode == null)
				return;
			var goals = new Dictionary<GridNode, int>();
			for(int i = 0; i < targetPoints.Length; i++)
			{
				GridNode node = graph.Nearest(targetPoints[i], true);
				if(node != null && !goals.ContainsKey(node))
					goals.Add(node, i);
			}
			if(goals.Count == 0)
				return;
			var search = new GridSearch(startNode.layout);
			GridNode last = search.Run(startNode, goals.ContainsKey, null);
			if(last == null)
				return;
			chosenTarget = goals[last];
			Vector3 target = targetPoints[chosenTarget];
			Fill(search.Trace(last), startPoint, graph.NodeUnder(target) == last ? target : (Vector3)last.position);
		}
	}
}
