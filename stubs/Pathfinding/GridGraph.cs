// Stand-in for the A* Pathfinding Project: the grid graph, laid over the scene's colliders by a scan.
using System;
using System.Collections.Generic;
using Pathfinding.Util;
using UnityEngine;

namespace Pathfinding
{
	/// <summary>
	/// A grid of width by depth square cells of nodeSize, centred on center in x and z. Each cell
	/// has a node at its middle, raised to the top of the ground under it.
	/// </summary>
	[Serializable]
	public class GridGraph : NavGraph
	{
		/// <summary>Columns along x: the grid that the next scan lays.</summary>
		public int width;

		/// <summary>Rows along z.</summary>
		public int depth;

		public float nodeSize = 1f;
		public Vector3 center;
		public GraphCollision collision = new GraphCollision();

		/// <summary>The nodes of the last scan, row by row along z, x fastest.</summary>
		[NonSerialized] public GridNode[] nodes;

		[NonSerialized] internal GridLayout layout;

		public int Width { get { return width; } set { width = value; } }
		public int Depth { get { return depth; } set { depth = value; } }

		/// <summary>
		/// Makes the grid's size in the world follow width and depth. The scan reads width, depth
		/// and nodeSize as they are then, so this only keeps the counts from going below zero.
		/// </summary>
		public void UpdateSizeFromWidthDepth()
		{
			width = Math.Max(0, width);
			depth = Math.Max(0, depth);
		}

		/// <summary>Calls the action with each node in row order (x fastest) until it returns false.</summary>
		public void GetNodes(GraphNodeDelegateCancelable action)
		{
			if(nodes == null)
				return;
			foreach(GridNode node in nodes)
			{
				if(!action(node))
					return;
			}
		}

		/// <summary>
		/// The nodes whose x and z lie inside the bounds, edges included (to the millimetre), in row
		/// order. The height of the bounds is not looked at: the grid has one node to a cell. The
		/// list comes from ListPool and may be given back to it.
		/// </summary>
		public List<GraphNode> GetNodesInArea(Bounds bounds)
		{
			List<GraphNode> found = ListPool<GraphNode>.Claim();
			GridLayout lay = layout;
			if(lay == null || lay.nodes.Length == 0)
				return found;
			Vector3 min = bounds.min, max = bounds.max;
			int minX = Int3.ToFixed(min.x), maxX = Int3.ToFixed(max.x);
			int minZ = Int3.ToFixed(min.z), maxZ = Int3.ToFixed(max.z);
			int x0 = Math.Max(0, lay.Column(min.x) - 1), x1 = Math.Min(lay.width - 1, lay.Column(max.x) + 1);
			int z0 = Math.Max(0, lay.Row(min.z) - 1), z1 = Math.Min(lay.depth - 1, lay.Row(max.z) + 1);
			for(int z = z0; z <= z1; z++)
			{
				for(int x = x0; x <= x1; x++)
				{
					GridNode node = lay.nodes[z * lay.width + x];
					if(node.position.x >= minX && node.position.x <= maxX && node.position.z >= minZ && node.position.z <= maxZ)
						found.Add(node);
				}
			}
			return found;
		}

		/// <summary>Lays new nodes over the whole grid: no penalty, no unit.</summary>
		internal void Scan()
		{
			if(!(nodeSize > 0f))
				throw new InvalidOperationException("The grid graph's nodeSize must be above zero, not " + nodeSize + ".");
			int w = Math.Max(0, width), d = Math.Max(0, depth);
			var lay = new GridLayout(w, d, nodeSize, center);
			var colliders = new SceneColliders(collision);
			for(int z = 0; z < d; z++)
			{
				for(int x = 0; x < w; x++)
				{
					var node = new GridNode(lay, x, z);
					lay.nodes[node.index] = node;
					Place(node, colliders);
				}
			}
			layout = lay;
			nodes = lay.nodes;
		}

		/// <summary>
		/// Checks the ground and the obstacles again for the nodes whose cells the bounds reach, and
		/// half a node beyond, as the library widens a physics update by its collision check's
		/// diameter (one node by default); penalty and unit stay.
		/// </summary>
		internal void UpdateArea(Bounds bounds, SceneColliders colliders)
		{
			GridLayout lay = layout;
			float margin = nodeSize * 0.5f;
			for(int z = Math.Max(0, lay.Row(bounds.min.z - margin)); z <= Math.Min(lay.depth - 1, lay.Row(bounds.max.z + margin)); z++)
			{
				for(int x = Math.Max(0, lay.Column(bounds.min.x - margin)); x <= Math.Min(lay.width - 1, lay.Column(bounds.max.x + margin)); x++)
					Place(lay.nodes[z * lay.width + x], colliders);
			}
		}

		/// <summary>
		/// A node stands on the highest top of the ground colliders whose x-z footprint holds its
		/// middle (edges included). It can be walked when there is such ground and no obstacle
		/// collider overlaps its cell (by more than a sliver, so one that only touches the cell's
		/// edge does not) while reaching from below ObstacleHeight over the ground to above it.
		/// Without ground it stays at the grid's height, not walkable.
		/// </summary>
		static void Place(GridNode node, SceneColliders colliders)
		{
			GridLayout lay = node.layout;
			float half = lay.nodeSize * 0.5f;
			float wx = lay.originX + (node.x + 0.5f) * lay.nodeSize;
			float wz = lay.originZ + (node.z + 0.5f) * lay.nodeSize;
			bool grounded = false;
			float y = lay.height;
			foreach(Bounds b in colliders.ground)
			{
				Vector3 min = b.min, max = b.max;
				if(wx < min.x - Epsilon || wx > max.x + Epsilon || wz < min.z - Epsilon || wz > max.z + Epsilon)
					continue;
				if(!grounded || max.y > y)
					y = max.y;
				grounded = true;
			}
			bool blocked = false;
			if(grounded)
			{
				foreach(Bounds b in colliders.obstacles)
				{
					Vector3 min = b.min, max = b.max;
					bool overlaps = Math.Min(max.x, wx + half) - Math.Max(min.x, wx - half) > Epsilon
						&& Math.Min(max.z, wz + half) - Math.Max(min.z, wz - half) > Epsilon;
					if(overlaps && max.y > y + Epsilon && min.y < y + ObstacleHeight)
					{
						blocked = true;
						break;
					}
				}
			}
			node.position = (Int3)new Vector3(wx, y, wz);
			node.Walkable = grounded && !blocked;
		}

		const float Epsilon = 1e-4f;

		/// <summary>How high over the ground an obstacle still stands in the way.</summary>
		const float ObstacleHeight = 2f;

		/// <summary>
		/// The node nearest to the point in x and z, among the walkable ones when asked; null when
		/// there is none.
		/// </summary>
		internal GridNode Nearest(Vector3 point, bool walkableOnly)
		{
			GridLayout lay = layout;
			if(lay == null || lay.nodes.Length == 0)
				return null;
			long px = Int3.ToFixed(point.x), pz = Int3.ToFixed(point.z);
			int cx = lay.Column(point.x), cz = lay.Row(point.z);
			GridNode best = null;
			long bestDistance = long.MaxValue;
			if(cx < 0 || cx >= lay.width || cz < 0 || cz >= lay.depth)
			{
				foreach(GridNode node in lay.nodes)
					Consider(node, px, pz, walkableOnly, ref best, ref bestDistance);
				return best;
			}
			// Rings of cells around the point's cell: a node r rings out is at least (r - 0.5)
			// cells away, so the search ends once the best is nearer than that.
			int rings = Math.Max(Math.Max(cx, lay.width - 1 - cx), Math.Max(cz, lay.depth - 1 - cz));
			for(int r = 0; r <= rings; r++)
			{
				if(best != null)
				{
					double bound = (r - 0.5) * lay.nodeSize * Int3.Precision;
					if(bound > 0 && bestDistance <= bound * bound)
						break;
				}
				for(int z = cz - r; z <= cz + r; z++)
				{
					int step = z == cz - r || z == cz + r ? 1 : Math.Max(1, 2 * r);
					for(int x = cx - r; x <= cx + r; x += step)
					{
						GridNode node = lay.At(x, z);
						if(node != null)
							Consider(node, px, pz, walkableOnly, ref best, ref bestDistance);
					}
				}
			}
			return best;
		}

		static void Consider(GridNode node, long px, long pz, bool walkableOnly, ref GridNode best, ref long bestDistance)
		{
			if(walkableOnly && !node.Walkable)
				return;
			long dx = node.position.x - px, dz = node.position.z - pz;
			long distance = dx * dx + dz * dz;
			if(distance < bestDistance)
			{
				best = node;
				bestDistance = distance;
			}
		}

		/// <summary>The node of the cell that holds the point, or null when the point is off the grid.</summary>
		internal GridNode NodeUnder(Vector3 point)
		{
			GridLayout lay = layout;
			return lay == null ? null : lay.At(lay.Column(point.x), lay.Row(point.z));
		}
	}

	/// <summary>The cells of one scan: the nodes keep the layout they were laid in.</summary>
	internal sealed class GridLayout
	{
		internal readonly GridNode[] nodes;
		internal readonly int width;
		internal readonly int depth;
		internal readonly float nodeSize;
		internal readonly float originX;
		internal readonly float originZ;
		internal readonly float height;

		/// <summary>The cost of a step to a side and of a diagonal step, in the units of Int3.</summary>
		internal readonly long straightCost;
		internal readonly long diagonalCost;

		internal GridLayout(int width, int depth, float nodeSize, Vector3 center)
		{
			this.width = width;
			this.depth = depth;
			this.nodeSize = nodeSize;
			originX = center.x - width * nodeSize * 0.5f;
			originZ = center.z - depth * nodeSize * 0.5f;
			height = center.y;
			nodes = new GridNode[width * depth];
			straightCost = (long)Math.Round(nodeSize * (double)Int3.Precision);
			diagonalCost = (long)Math.Round(nodeSize * Math.Sqrt(2.0) * Int3.Precision);
		}

		internal GridNode At(int x, int z)
		{
			return x < 0 || x >= width || z < 0 || z >= depth ? null : nodes[z * width + x];
		}

		internal int Column(float worldX) { return Cell(worldX, originX, width); }
		internal int Row(float worldZ) { return Cell(worldZ, originZ, depth); }

		/// <summary>The cell index, kept a step past either end for points far off the grid.</summary>
		int Cell(float value, float origin, int count)
		{
			double cell = Math.Floor((value - (double)origin) / nodeSize);
			return (int)Math.Max(-1.0, Math.Min(count, cell));
		}
	}

	/// <summary>The bounds of the enabled colliders of the scene, sorted by a graph's collision masks.</summary>
	internal sealed class SceneColliders
	{
		internal readonly List<Bounds> ground = new List<Bounds>();
		internal readonly List<Bounds> obstacles = new List<Bounds>();

		/// <summary>A collider on a layer of both masks counts as an obstacle.</summary>
		internal SceneColliders(GraphCollision collision)
		{
			foreach(Collider c in (Collider[])UnityEngine.Object.FindObjectsOfType(typeof(Collider)))
			{
				if(!c.enabled)
					continue;
				int bit = 1 << c.gameObject.layer;
				if((collision.mask & bit) != 0)
					obstacles.Add(c.bounds);
				else if((collision.heightMask & bit) != 0)
					ground.Add(c.bounds);
			}
		}
	}
}
