/*
 * SortNode records the rank the sorter gives it. The test sorts three nodes in place, one of which
 * names a dependency that no node has, and checks the order and a rank. It then checks that a
 * three-node cycle throws CycleExistsException.
 */
using com.melsabex.util.topologicalsort;
using Xunit;

namespace melsabex.Agent.Tests.Util
{
	/// <summary>
	/// Extensions are loaded in the order of this sort: every extension after the ones it names
	/// as dependencies, and a dependency cycle refused.
	/// </summary>
	public class TopologicalSortTests
	{
		private sealed class SortNode : ITopologicalSortNode
		{
			private readonly string fId;
			private readonly string[] fDependencies;
			/// <summary>
			/// Stays -1 until the sorter calls setRank.
			/// </summary>
			internal int fRank = -1;

			internal SortNode(string id, params string[] dependencies)
			{
				fId = id;
				fDependencies = dependencies;
			}

			public string ITopologicalSortNode_getId()
			{
				return fId;
			}

			public string[] ITopologicalSort_getDependencies()
			{
				return fDependencies;
			}

			public void ITopologicalSort_setRank(int rank)
			{
				fRank = rank;
			}
		}

		/// <summary>
		/// Linear search by id; returns -1 when no node matches.
		/// </summary>
		private static int indexOf(ITopologicalSortNode[] nodes, string id)
		{
			for (int i = 0; i < nodes.Length; i++)
			{
				if (nodes[i].ITopologicalSortNode_getId() == id)
				{
					return i;
				}
			}
			return -1;
		}

		[Fact]
		public void DependenciesComeFirstAndCyclesAreRefused()
		{
			SortNode web = new SortNode("web", "core", "sql");
			// "absent" matches no node, yet the sort succeeds and the array still holds three
			// nodes.
			SortNode sql = new SortNode("sql", "core", "absent");
			SortNode core = new SortNode("core");
			ITopologicalSortNode[] nodes = { web, sql, core };

			TopologicalSorter.sort(nodes);

			Assert.Equal(3, nodes.Length);
			Assert.True(indexOf(nodes, "core") < indexOf(nodes, "sql"));
			Assert.True(indexOf(nodes, "sql") < indexOf(nodes, "web"));
			// A rank equals the node's position after sorting: web depends on both others, so it
			// sits at index 2.
			Assert.Equal(indexOf(nodes, "web"), web.fRank);

			// a needs b, b needs c and c needs a.
			ITopologicalSortNode[] cycle = { new SortNode("a", "b"), new SortNode("b", "c"), new SortNode("c", "a") };
			Assert.Throws<CycleExistsException>(() => TopologicalSorter.sort(cycle));
		}
	}
}
