// Stand-in for the A* Pathfinding Project: AstarPath, the component that holds the graphs, scans
// them, applies graph updates and works out the paths started on it.
using System;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

public class AstarPath : MonoBehaviour
{
	/// <summary>The AstarPath in use: the last one to wake, until it is destroyed.</summary>
	public static AstarPath active;

	public AstarData astarData = new AstarData();

	readonly List<Path> queue = new List<Path>();
	readonly List<Bounds> pendingUpdates = new List<Bounds>();

	public NavGraph[] graphs { get { return astarData.graphs; } }

	/// <summary>Becomes the active one, and scans a grid that has a size set.</summary>
	void Awake()
	{
		active = this;
		BindGraphs();
		GridGraph grid = astarData.gridGraph;
		if(grid != null && grid.width > 0 && grid.depth > 0)
			Scan();
	}

	/// <summary>Another AstarPath that is still in the scene takes over, if there is one.</summary>
	void OnDestroy()
	{
		if(!ReferenceEquals(active, this))
			return;
		active = null;
		foreach(AstarPath other in (AstarPath[])FindObjectsOfType(typeof(AstarPath)))
		{
			if(!ReferenceEquals(other, this))
			{
				active = other;
				break;
			}
		}
	}

	/// <summary>Applies the graph updates, then works out the paths started before this frame.</summary>
	void Update()
	{
		FlushGraphUpdates();
		if(queue.Count == 0)
			return;
		int frame = Time.frameCount;
		List<Path> due = queue.FindAll(p => p.queuedFrame < frame);
		queue.RemoveAll(p => p.queuedFrame < frame);
		GridGraph grid = astarData.gridGraph;
		foreach(Path p in due)
		{
			try
			{
				if(grid == null)
					p.Fail();
				else
					p.Calculate(grid);
			}
			catch(Exception e)
			{
				Debug.LogError(e.ToString());
				p.Fail();
			}
			p.Complete();
		}
	}

	void BindGraphs()
	{
		if(astarData.graphs == null)
			return;
		foreach(NavGraph graph in astarData.graphs)
		{
			if(graph != null)
				graph.active = this;
		}
	}

	/// <summary>Lays every grid graph anew over the scene's colliders; pending graph updates are dropped.</summary>
	public void Scan()
	{
		pendingUpdates.Clear();
		BindGraphs();
		if(astarData.graphs == null)
			return;
		foreach(NavGraph graph in astarData.graphs)
		{
			if(graph is GridGraph)
				((GridGraph)graph).Scan();
		}
	}

	/// <summary>
	/// Asks for the nodes in the bounds to be checked again against the colliders, as a scan
	/// would; it is done at the next Update or FlushGraphUpdates.
	/// </summary>
	public void UpdateGraphs(Bounds bounds)
	{
		pendingUpdates.Add(bounds);
	}

	/// <summary>Applies the pending graph updates now.</summary>
	public void FlushGraphUpdates()
	{
		if(pendingUpdates.Count == 0)
			return;
		Bounds[] updates = pendingUpdates.ToArray();
		pendingUpdates.Clear();
		if(astarData.graphs == null)
			return;
		foreach(NavGraph graph in astarData.graphs)
		{
			var grid = graph as GridGraph;
			if(grid == null)
				continue;
			var colliders = new SceneColliders(grid.collision);
			foreach(Bounds bounds in updates)
				grid.UpdateArea(bounds, colliders);
		}
	}

	/// <summary>The node of the grid graph nearest to the position in x and z that the constraint allows.</summary>
	public NNInfo GetNearest(Vector3 position, NNConstraint constraint)
	{
		GridGraph grid = astarData.gridGraph;
		return new NNInfo(grid == null ? null : grid.Nearest(position, constraint != null && constraint.walkableOnly));
	}

	/// <summary>
	/// Queues the path on the active AstarPath. It is worked out in that one's Update of a later
	/// frame, as the library's search thread answers later, and its callback is called then.
	/// </summary>
	public static void StartPath(Path p)
	{
		if(p == null)
			throw new ArgumentNullException("p");
		if(active == null)
		{
			Debug.LogError("There is no AstarPath object in the scene to start the path on.");
			return;
		}
		p.queuedFrame = Time.frameCount;
		active.queue.Add(p);
	}
}
