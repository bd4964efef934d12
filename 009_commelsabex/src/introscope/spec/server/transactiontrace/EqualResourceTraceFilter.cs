/*
 * Matches a trace when its root, or any node below it, has a resource equal to the filter's
 * resource string. The search is recursive and depth-first over IEventDataNode sub-nodes and stops
 * at the first match. shouldCollect accepts every parameter map, so the decision rests on
 * passesFilter over the built tree. Only the resource string is serialized, and equality and
 * hashing use it alone.
 */
using System;

using Object = System.Object;
using com.melsabex.util.text;
using com.melsabex.introscope.spec.server.beans.event_Renamed;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.adt;
using IEventDataNode = com.melsabex.introscope.spec.server.beans.event_Renamed.IEventDataNode;

namespace com.melsabex.introscope.spec.server.transactiontrace
{
    /// <summary>
    /// A match filter that matches transactions that contain at least one node with an exact match of the 
    /// resource field.
    /// </summary>
    /// <seealso cref="ITransactionTraceFilter">
    /// </seealso>
    /// <seealso cref="TransactionComponentData">
    /// </seealso>
    public class EqualResourceTraceFilter : ATransactionTraceFilter
    {
        private String fResource;

        public EqualResourceTraceFilter()
        {
        }

        public EqualResourceTraceFilter(String resource)
        {
            fResource = resource;
        }

        public override int ITransactionTraceFilter_getFilterType()
        {
            return (8);
        }

        /// <summary>
        /// The node's resource is the receiver of Equals, so it must be non-null, while a null
        /// fResource simply never matches. Recursion depth grows with tree depth, and the first
        /// matching child ends the loop.
        /// </summary>
        public virtual bool ITransactionTraceFilter_passesFilterIEv(IEventDataNode root)
        {
            if (root.getResource().Equals(fResource))
            {
                return (true);
            }
              int numChildren = root.getSubNodeCount();
              for (int i = 0; i < numChildren; ++i)
              {
                  var matches = this.ITransactionTraceFilter_passesFilterIEv (root.getSubNode(i));
                  if (matches) {
                    return matches;
                  }
              }
            return (false);
        }

        public override bool ITransactionTraceFilter_passesFilter(TransactionComponentData root)
        {
            // The cast requires the component to also implement IEventDataNode; otherwise it
            // throws InvalidCastException.
            return ITransactionTraceFilter_passesFilterIEv((IEventDataNode)root);
        }

        /// <summary>
        /// Accepts every parameter map, leaving the decision to passesFilter.
        /// </summary>
        public override bool shouldCollect(MapGlue parameters)
        {
            return true;
        }

        public override bool isHeadFilter()
        {
            return false;
        }

        public override String ITransactionTraceFilter_getLocalizedDescription(IStringLocalizer localizer)
        {
            return ("Unimplemented");
        }

        public override String ITransactionTraceFilter_getLocalizedStatusMessage(IStringLocalizer localizer)
        {
            return ("Unimplemented");
        }

        public override string ITransactionTraceFilter_getLocalizedStatusMessage(IStringLocalizer localizer, System.Globalization.CultureInfo locale)
        {
            return ("Unimplemented");
        }

        /// <summary>
        /// Writes only the resource; readExternal reads it back through readInternal.
        /// </summary>
        public override void ITransactionTraceFilter_write(DataOutputGlue @out)
        {
            @out.writeUTF(fResource);
        }

        private void readInternal(DataInputGlue @in)
        {
            fResource = @in.readUTF();
        }

        public override void writeExternal(ObjectOutputGlue @out)
        {
            ITransactionTraceFilter_write(@out);
        }

        public override void readExternal(ObjectInputGlue @in)
        {
            readInternal(@in);
        }

        public override int GetHashCode()
        {
            return (fResource.GetHashCode());
        }

        /// <summary>
        /// Filters are equal when their resource strings are equal; the other filter's resource is
        /// the receiver of Equals, so it must be non-null.
        /// </summary>
        public override bool Equals(Object o)
        {
            if (o == this)
            {
                return true;
            }
            if ((o != null) && (o is EqualResourceTraceFilter))
            {
                EqualResourceTraceFilter filter = (EqualResourceTraceFilter)o;
                return (filter.fResource.Equals(fResource));
            }
            return (false);
        }

    }
}
