/*
 * A per-ID vertex for TopologicalSorter. It wraps the external node, counts how many input entries
 * shared its ID, lists the nodes it depends on as incoming nodes, and carries a white, gray or
 * black color for depth-first traversal.
 */
using com.melsabex.dotnetglue.java.util;
using com.melsabex.wilyassert;

namespace com.melsabex.util.topologicalsort
{
    public class Node
    {
        internal const int kWhite = 0;

        internal const int kGray = 1;

        internal const int kBlack = 2;

        /// <summary>
        /// Starts at kWhite (0), meaning not yet visited.
        /// </summary>
        internal int fColor;

        internal string fId;

        internal ITopologicalSortNode fExtNode;

        /// <summary>
        /// Starts at 1 for the first entry with this ID. sort writes the external node back this
        /// many times, so with duplicate IDs the first-seen node fills every slot.
        /// </summary>
        internal int fOccurenceCount = 1;

        internal ListGlue fIncomingNodes = new ArrayListGlue();

        public Node(ITopologicalSortNode n)
        {
            fId = n.ITopologicalSortNode_getId();
            fExtNode = n;
        }

        public virtual int getColor()
        {
            return fColor;
        }

        public virtual void setColor(int color)
        {
            Assertion.melsabexAssert(fColor == kWhite || fColor == kGray || fColor != kBlack);
            fColor = color;
        }

        public virtual ITopologicalSortNode getExternalNode()
        {
            return fExtNode;
        }

        public virtual void addIncomingNode(Node incomingNode)
        {
            fIncomingNodes.add(incomingNode);
        }

        public virtual ListGlue getIncomingNodes()
        {
            return fIncomingNodes;
        }

        public virtual int getOccurenceCount()
        {
            return fOccurenceCount;
        }

        public virtual void incrOccurenceCount()
        {
            fOccurenceCount++;
        }
    }
}
