using com.melsabex.dotnetglue.java.util;
using System;
using com.melsabex.wilyassert;

namespace com.melsabex.util.topologicalsort
{
    /// <summary> A class to perform topological sorting on a set of items</summary>
    public class TopologicalSorter
    {
        /// <summary>
        /// Keyed by id. Independent nodes come out in hash map iteration order, not input order.
        /// </summary>
        internal MapGlue fNodes = new HashMapGlue();

        /// <summary> Initialize the sorter to a list of ITopologicalSortNode,
        /// which they need to satisfy, and they have a list of dependencies
        /// to other ITopologicalSortNode objects.
        ///
        /// </summary>
        private TopologicalSorter(CollectionGlue nodes)
        {
            // A null collection leaves the sorter empty.
            if (nodes == null)
            {
                return ;
            }
            // create the Node representation object

            IteratorGlue iter = nodes.iterator();
            while (iter.hasNext())
            {
                ITopologicalSortNode node = (ITopologicalSortNode) iter.next();
                // A later object with an id already seen is dropped; only the count grows. For
                // input [A, B, A2] with A2 sharing A's id, A is written back twice and A2 is lost.
                Node n = (Node) fNodes.getValue(node.ITopologicalSortNode_getId());
                if (n == null)
                {
                    fNodes.put(node.ITopologicalSortNode_getId(), new Node(node));
                }
                else
                {
                    n.incrOccurenceCount();
                }
            }
            // create the links, pointing from node to ones that we depend on
            iter = fNodes.values().iterator();
            while (iter.hasNext())
            {
                Node n = (Node) iter.next();
                System.String[] dependencies = n.getExternalNode().ITopologicalSort_getDependencies();
                if (dependencies != null)
                {
                    // add what we depend upon to our incoming node list
                    for (int i = 0; i < dependencies.Length; i++)
                    {
                        Node outgoing = (Node) fNodes.getValue(dependencies[i]);
                        // Dependency ids that are absent from the input are ignored.
                        if (outgoing != null)
                        {
                            n.addIncomingNode(outgoing);
                        }
                    }
                }
            }
        }

        private void traverseNode(Node n, ListGlue outputList)
        {
            // set color and traverse
            if (n.getColor() == Node.kGray)
            {
                throw new CycleExistsException("Cycle exists involving node " + n.getExternalNode().ITopologicalSortNode_getId());
            }
            else if (n.getColor() == Node.kBlack)
            {
                return ;
            }
            else
            {
                // first recurse (go depth first)
                n.setColor(Node.kGray);

                // Recursion depth grows with the length of the dependency chain.
                ListGlue list = n.getIncomingNodes();
                for (int i = 0; i < list.size(); i++)
                {
                    Node n1 = (Node) list.getValue(i);
                    traverseNode(n1, outputList);
                }

                // now we can add this node to the output list
                int rank = outputList.size();
                n.getExternalNode().ITopologicalSort_setRank(rank);
                outputList.add(n);

                // change color now
                n.setColor(Node.kBlack);
            }
        }

        private void doSort(ListGlue outputList)
        {
            IteratorGlue it = fNodes.values().iterator();
            while (it.hasNext())
            {
                Node n = (Node) it.next();
                traverseNode(n, outputList);
            }
        }

        /// <summary> Sort the list which is a list of objects implementing
        /// the ITopologicalSortNode interface.  The list is modified in place.</summary>
        public static void  sort(ListGlue inputList)
        {
            if (inputList == null)
            {
                throw new System.ArgumentException("inputList cannot be null");
            }

            // A cycle throws before anything is written back, although setRank may already have
            // run on some nodes.
            TopologicalSorter ts = new TopologicalSorter(inputList);
            ArrayListGlue outputList = new ArrayListGlue();
            ts.doSort(outputList);

            // The occurrence counts sum to the input size, so index covers the input exactly.
            int index = 0;
            for (int i = 0; i < outputList.size(); i++)
            {
                Node n = (Node) outputList.getValue(i);
                for (int j = 0; j < n.getOccurenceCount(); j++)
                {
                    inputList.setValue(index++, n.getExternalNode());
                }
            }
        }

        public static void  sort(ITopologicalSortNode[] inputList)
        {
            if (inputList == null)
            {
                throw new System.ArgumentException("inputList cannot be null");
            }

            TopologicalSorter ts = new TopologicalSorter(ArraysGlue.asList((System.Object[]) inputList));
            ArrayListGlue outputList = new ArrayListGlue();
            ts.doSort(outputList);

            int index = 0;
            for (int i = 0; i < outputList.size(); i++)
            {
                Node n = (Node) outputList.getValue(i);
                for (int j = 0; j < n.getOccurenceCount(); j++)
                {
                    inputList[index++] = n.getExternalNode();
                }
            }
        }
    }
}
