using com.melsabex.isengard.messageprimitives.service;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.introscope.spec.server.beans.agent
{
	/// <summary>
	/// App map subset of the bridge service.
	/// </summary>
	public interface IAppMapAgentService : IMessageService
	{
		bool handleUpdateEdgeData(ListGlue edgeData);
		bool handleUpdateVertexData(ListGlue vertexData);
		/// <returns> granularity in milliseconds normalized to the aggregation </returns>
		long getGranularityForAgent();
	}
}
