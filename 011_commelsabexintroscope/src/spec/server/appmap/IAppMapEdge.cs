using System;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.spec.server.graph;
namespace com.melsabex.introscope.spec.server.appmap
{
    /// <summary> Represents an AppMap edge between two IntroscopeAppMapNode
    /// 
    /// </summary>
    public interface IAppMapEdge : IEdge
    {
        // -------------------------------------------------------------
        // METHODS
        // -------------------------------------------------------------
        // this map is used by all edges, but the properties that can be set for the
        // various applications is likely to be very different from application to
        // application.  It is also through this map that Application specific
        // properties must be set.
        MapGlue getProperties();
        /// <summary>
        /// These properties are kept apart from the shared property map that holds the
        /// application-specific properties.
        /// </summary>
        MapGlue getUserDefinedProperties();
        IAppMapVertex getHeadNode();
        IAppMapVertex getTailNode();
        DateTime getCreationDate();
        DateTime getUpdateDate();
        DateTime getLastReportedDate();
        /// <summary>
        /// The primary owner of the edge; the secondary owners below apply only to cross-process
        /// edges.
        /// </summary>
        IAppMapOwner getOwner();
        String getOwnedId();
        IAppMapEdgeOwnerType getOwnerType();
        String getOwnerName();
        IAppMapComponentUniqueKey getUniqueKey();
        /// <summary>
        /// These three flags say whether the head and tail are on different hosts, processes or
        /// agents.
        /// </summary>
        bool isCrossHosts();
        bool isCrossProcess();
        bool isCrossAgents();
        /// <summary> This methods return the Non null second owner for the head of the edge in the form
        /// if it is a crossProcess edge.
        /// </summary>
        IAppMapOwner getSecondaryHeadOwner();
        /// <summary> This methods return the Nonnull second owner for the tail of the edge in the form
        ///if it is a crossProcess edge.
        /// </summary>
        IAppMapOwner getSecondaryTailOwner();
    }
    /// <summary>
    /// An edge whose creation date can be changed after it is built.
    /// </summary>
    public interface IAppMapEdgeUpdatable : IAppMapEdge, IEdge
    {
        // -------------------------------------------------------------
        // METHODS
        // -------------------------------------------------------------
        void setCreationDate(ref DateTime creationDate);
    }
}
