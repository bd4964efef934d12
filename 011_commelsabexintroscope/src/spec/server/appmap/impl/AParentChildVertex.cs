using com.melsabex.dotnetglue.java.util;
namespace com.melsabex.introscope.spec.server.appmap.impl
{
	/// <summary> This class represents a special kind of AAppMapVertex
	/// used to model the parent/child relationships between the enterprise manager
	/// tiers.  In this way we'll be able to represent the tiers as peers of the
	/// agents, and model the agent vertex as a only a child vertex of its respected
	/// parent.  The type of the child vertex is taken from the vertex it is
	/// built from.
	/// </summary>
	public class AParentChildVertex:AAppMapVertex
	{
		/// <summary> Creates an empty vertex.
		/// </summary>
		public AParentChildVertex():base()
		{
			// do nothing!
		}
		
		/// <summary> This constructor:
		/// <p>
		/// 1. takes over the vertex type and the properties of the base vertex
		/// </summary>
		public AParentChildVertex(AAppMapVertex baseVertex):base()
		{
			// A new parent/child vertex starts with no metrics of its own; only the type and the
			// properties come from the base vertex.
			fMetrics = AbstractAppMapElement.NOINFO_METRICS;
			// the default (until we find a better idea) is to set this vertex to a
			// the same vertex-type as it's parent
			fType = baseVertex.getVertexType();
			// The base vertex's properties are copied entry by entry into this vertex's own map,
			// so later puts here, such as setParent, do not go into the base vertex's map.
			IteratorGlue it = ((CollectionGlue) baseVertex.getProperties().entrySet()).iterator();
			
			// the enterprise will have only one set of properties, which is
			// constructed during reading time, otherwise the properties will be
			// constructed asynchronously from the uptime of this class, which will
			// causa a runtime exception when iterating over the set
			while (it.hasNext())
			{
				MapEntryGlue entry = (MapEntryGlue) it.next();
				getProperties().put(entry.getKey(), entry.getValue());
			}
		}
		
		/// <summary> Set the parent of this vertex.
		/// </summary>
		/// <param name="parent">the parent
		/// </param>
		public virtual void  setParent(AParentChildVertex parent)
		{
			// I don't want to guarantee the parent is a "vertex parent", it could be
			// a name or something else in the future!
			getProperties().put(VertexAppMapProperties.Parent, parent);
		}
	}
}
