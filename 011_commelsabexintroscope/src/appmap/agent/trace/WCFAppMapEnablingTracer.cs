/*
 * Runs the base AppMap start and finish logic for a WCF call only when the invocation holds a true
 * SHOULD_TRACE value. Both overrides test the same flag, so the component additions and removals
 * stay paired.
 */
using System;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.util.properties;

namespace com.melsabex.introscope.appmap.agent.trace
{
	public class WCFAppMapEnablingTracer:AppMapEnablingTracer
	{
		private System.String kShouldTrace = "SHOULD_TRACE";
		public WCFAppMapEnablingTracer(IAgent agent, AttributeListing attributeListing, ProbeIdentification probeIdentification, System.Object sample):base(agent, attributeListing, probeIdentification, sample)
		{
		}
		
		public override void ITracer_startTrace(int tracerIndex, InvocationData data)
		{
			this.getFormattedResource();
			// A missing value skips tracing; a non-Boolean value under the key makes the cast
			// throw.
			if (data.get_Renamed(kShouldTrace) != null && ((System.Boolean) data.get_Renamed(kShouldTrace)))
			{
				base.ITracer_startTrace(tracerIndex, data);
			}
		}
		
		public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
		{
			if (data.get_Renamed(kShouldTrace) != null && ((System.Boolean) data.get_Renamed(kShouldTrace)))
			{
				base.ITracer_finishTrace(tracerIndex, data);
			}
		}
	}
}
