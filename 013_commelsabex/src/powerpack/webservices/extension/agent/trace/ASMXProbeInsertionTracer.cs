/*
 * Sets the thread's web-service flag when its probe starts, which is what lets the ASMX
 * blame-point and error-reporting tracers handle the call; it records no metric and does nothing
 * at finish.
 */
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.agent.trace;
using com.melsabex.util.properties;
using com.melsabex.powerpack.webservices.dotnet;


namespace com.melsabex.powerpack.webservices.@extension.agent.trace
{
	public class ASMXProbeInsertionTracer : com.melsabex.introscope.agent.trace.ASingleMetricTracerFactory
	{
		public ASMXProbeInsertionTracer(com.melsabex.introscope.agent.IAgent agent, com.melsabex.util.properties.AttributeListing attributeListing, com.melsabex.introscope.agent.trace.ProbeIdentification probeIdentification, System.Object sample) : base(agent, attributeListing, probeIdentification, sample)
		{
		}

		protected override com.melsabex.introscope.agent.stat.IDataAccumulator createDataAccumulator(string formattedMetricName)
		{
			return null;
		}

		public override void ITracer_startTrace(int tracerIndex, com.melsabex.introscope.agent.trace.InvocationData data)
		{
			WSMThreadLocal.insertIsWebServiceIntoThreadContext(true);
		}

		/// <summary>
		/// The flag is not reset here; the first ASMX blame-point or error-reporting start on the
		/// thread clears it.
		/// </summary>
		public override void ITracer_finishTrace(int tracerIndex, com.melsabex.introscope.agent.trace.InvocationData data)
		{

		}
	}
}
