namespace com.melsabex.util.topologicalsort
{
	/// <summary>
	/// An item that TopologicalSorter can order: it has an id, names the ids it depends on, and
	/// is told its place in the sorted order.
	/// </summary>
	public interface ITopologicalSortNode
	{
		/// <summary>The id that other nodes name as a dependency.</summary>
		System.String ITopologicalSortNode_getId();

		/// <summary>The ids of the nodes that must come before this one; may be null.</summary>
		System.String[] ITopologicalSort_getDependencies();

		/// <summary>Told the node's index in the sorted order.</summary>
		void ITopologicalSort_setRank(int rank);
	}
}
