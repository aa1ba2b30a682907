// Stand-in for the A* Pathfinding Project: the nearest-node query's constraint and answer.
namespace Pathfinding
{
	/// <summary>Which nodes a nearest-node query may answer with.</summary>
	public class NNConstraint
	{
		internal bool walkableOnly;

		NNConstraint()
		{
		}

		/// <summary>Walkable nodes only.</summary>
		public static NNConstraint Default { get { return new NNConstraint { walkableOnly = true }; } }
	}

	public struct NNInfo
	{
		/// <summary>The nearest node that the constraint allows, or null when there is none.</summary>
		public GraphNode node;

		internal NNInfo(GraphNode node)
		{
			this.node = node;
		}
	}
}
