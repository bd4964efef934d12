/*
 * Holds the interface version constant for the ongoing query service and the QueryID value type
 * that identifies one query across the wire.
 */
using com.melsabex.dotnetglue.java.io;
using com.melsabex.isengard.messageprimitives.service;
using com.melsabex.util.io;

namespace com.melsabex.isengard.ongoingquery
{
    public struct IOngoingQueryService_Fields
    {
        /// <summary>
        /// Version indicator of this interface.
        /// </summary>
        public static readonly int kInterfaceVersion = 1;
    }
    /// <summary>
    /// Serialized as a single int. writeExternal writes fID and the ObjectInputGlue constructor
    /// reads it back, so both must stay in step.
    /// </summary>
    public class QueryID : IConstructorExternalizable
    {
        private int fID;

        public QueryID(ObjectInputGlue in_Renamed)
        {
            fID = in_Renamed.readInt();
        }

        public QueryID(int id)
        {
            fID = id;
        }

        public virtual void writeExternal(ObjectOutputGlue out_Renamed)
        {
            out_Renamed.writeInt(fID);
        }

        public override bool Equals(System.Object obj)
        {
            if (this == obj)
            {
                return true;
            }
            // Equality and hash use only fID, so a QueryID(7) read from the network matches
            // QueryID(7) in the map.
            return (obj is QueryID) && (((QueryID)obj).fID == fID);
        }

        public override int GetHashCode()
        {
            return fID;
        }
    }
}
