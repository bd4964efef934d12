/*
 * Returns its timeslice data as an AgentMetricData array through toArray.
 */
using com.melsabex.introscope.spec.metric;

namespace com.melsabex.introscope.spec.server.beans.agent
{
	public interface ICompressedTimesliceData
	{
		AgentMetricData[] toArray();
	}
}
