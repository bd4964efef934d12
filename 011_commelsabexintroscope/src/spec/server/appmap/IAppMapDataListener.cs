namespace com.melsabex.introscope.spec.server.appmap
{
	/// <summary> Interested clients can register with the AppMapOracle to receive
	/// callbacks upon changes to the data context.
	/// </summary>
	public interface IAppMapDataListener
	{
        /// <summary>
        /// Viz(TM) file save and replay service callback for vertex data
        /// </summary>
        /// <param name="vertexData">array of vertex data</param>
        void IAppMapDataListener_reportVertexData(IAppMapVertex[] vertexData);
        /// <summary>
        /// Viz(TM) file save and replay service callback for edge data.  You can cast these to AAppMapEdge.AEdgeServerSnapshot if you
        /// needed.
        /// </summary>
        /// <param name="edgeData">array of edge data</param>
        void IAppMapDataListener_reportEdgeData(IAppMapEdge[] edgeData);
	}
}
