// Stand-in for the A* Pathfinding Project: the nodes of a grid graph and Int3, their position in
// millimetres.
using System;
using UnityEngine;

namespace Pathfinding
{
	public delegate void GraphNodeDelegate(GraphNode node);

	/// <summary>Returning false stops the walk over the nodes.</summary>
	public delegate bool GraphNodeDelegateCancelable(GraphNode node);

	/// <summary>A world position in fixed point: 1000 to the world unit.</summary>
	public struct Int3
	{
		internal const int Precision = 1000;

		public int x;
		public int y;
		public int z;

		internal Int3(int x, int y, int z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public int this[int index]
		{
			get { return index == 0 ? x : index == 1 ? y : index == 2 ? z : throw new IndexOutOfRangeException("Invalid Int3 index!"); }
		}

		public static explicit operator Vector3(Int3 p)
		{
			return new Vector3(p.x / (float)Precision, p.y / (float)Precision, p.z / (float)Precision);
		}

		public static explicit operator Int3(Vector3 v)
		{
			return new Int3(ToFixed(v.x), ToFixed(v.y), ToFixed(v.z));
		}

		internal static int ToFixed(float value)
		{
			return (int)Math.Round(value * (double)Precision);
		}

		public override string ToString() { return "(" + x + ", " + y + ", " + z + ")"; }
	}

	/// <summary>
	/// A node: where it is, whether it can be walked, what entering it costs on top of the way, and
	/// the game's own mark of the unit that stands on it.
	/// </summary>
	public abstract class GraphNode
	{
		public Int3 position;

		/// <summary>The game's change to the library: the unit whose footprint holds this node.</summary>
		public Unit unit;

		internal GraphNode()
		{
		}

		public bool Walkable { get; set; }

		/// <summary>Added to the cost of every step into this node (1000 is one world unit of way).</summary>
		public uint Penalty { get; set; }

		/// <summary>Calls the action with each node that this one leads to.</summary>
		public abstract void GetConnections(GraphNodeDelegate action);
	}

	/// <summary>A cell of a grid graph, at column x and row z of the grid it was laid in.</summary>
	public class GridNode : GraphNode
	{
		internal readonly GridLayout layout;
		internal readonly int x;
		internal readonly int z;
		internal readonly int index;

		internal GridNode(GridLayout layout, int x, int z)
		{
			this.layout = layout;
			this.x = x;
			this.z = z;
			index = z * layout.width + x;
		}

		/// <summary>
		/// The walkable nodes beside this one on the grid, in -z, -x, +x, +z order; none when this
		/// one is not walkable. Only the four sides: the game reads a connection as a neighbour on
		/// one axis (Wall.ChangeNeighbors), while paths may also go diagonally.
		/// </summary>
		public override void GetConnections(GraphNodeDelegate action)
		{
			if(!Walkable)
				return;
			Visit(x, z - 1, action);
			Visit(x - 1, z, action);
			Visit(x + 1, z, action);
			Visit(x, z + 1, action);
		}

		void Visit(int nx, int nz, GraphNodeDelegate action)
		{
			GridNode other = layout.At(nx, nz);
			if(other != null && other.Walkable)
				action(other);
		}
	}
}
