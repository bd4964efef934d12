using System;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.spec.server.graph;
namespace com.melsabex.introscope.spec.server.appmap
{
    // interface for the vertex hierarchy levels
    public interface IAppMapVertexHierarchyLevel
    {
        // -------------------------------------------------------------
        // METHODS
        // -------------------------------------------------------------
        bool isParentOf(IAppMapVertexHierarchyLevel candidateChild);
    }
    /// <summary> Represents an app map vertex.
    /// 
    /// </summary>
    public interface IAppMapVertex : IVertex
    {
        // -------------------------------------------------------------
        // METHODS
        // -------------------------------------------------------------
        SetGlue getMetricPaths();
        DateTime getCreationDate();
        DateTime getUpdateDate();
        DateTime getLastReportedDate();
        /// <summary>
        /// The parent vertex, one level up in the hierarchy.
        /// </summary>
        IAppMapVertex getParent();
        String getVertexType();
        IAppMapVertexAbstractionLevel getLevel();
        /// <summary>
        /// Used with isParentOf to decide which levels may contain which.
        /// </summary>
        IAppMapVertexHierarchyLevel getParentHierarchyLevel();
        MapGlue getProperties();
        MapGlue getUserDefinedProperties();
        IAppMapComponentUniqueKey getUniqueKey();
        /// <summary> AppMap 4.0 returns the agent name in the vertex
        /// 
        /// </summary>
        String getAgentName();
        String getHostName();
        String getFullyQualifiedHostName();
        String getProcessName();
    }
    // A vertex that can change - add agent name
    public interface IAppMapVertexUpdatable : IAppMapVertex, IVertex
    {
        /// <summary>
        /// These setters change a vertex after it is built, including its type and its agent.
        /// </summary>
        void setAgentName(String agentName);
        void setCreationDate(ref DateTime creationDate);
        void setType(String type);
    }
}
