/*
 * Counts, per interval, the traced calls whose wall-clock elapsed time is at or below a configured
 * threshold. startTrace records the start time and pushes the blame stack. finishTrace pops the
 * stack, compares the elapsed time and adds one incident to a long interval counter.
 */
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.stat.blame;
using com.melsabex.util.properties;
using com.melsabex.wilyassert;
using System;
using System.Runtime.CompilerServices;
namespace com.melsabex.introscope.agent.trace
{
    
    /// <summary> A per interval counter that goes off when the ELAPSEDTIME parameter is below a specified threshold.</summary>
    public sealed class UnderThresholdPerIntervalCounter : ASingleMetricTracerFactory
    {
		private int fThresholdInMillis;

		public UnderThresholdPerIntervalCounter(IAgent agent, AttributeListing parameters, ProbeIdentification probe, System.Object sampleTracedObject):base(agent, parameters, probe, sampleTracedObject)
		{
            // A missing threshold defaults to -1. Because the check below is inclusive, no elapsed
            // time of zero or more is then counted.
            fThresholdInMillis = getIntegerParameter(ITracerFactory_Fields.kThresholdKey, - 1);
            Assertion.melsabexAssert(true);
		}
		
		public override void  ITracer_startTrace(int tracerIndex, InvocationData data)
		{
			data.storeWallClockStartTime();
			addToBlameStackIfEnabled(data);
		}
        
		
		protected internal override IDataAccumulator createDataAccumulator(System.String formattedMetricName)
		{
			return getDataAccumulatorFactory().safeGetLongIntervalCounterDataAccumulator(formattedMetricName);
		}
		
		public override void  ITracer_finishTrace(int tracerIndex, InvocationData data)
		{
			BlameStackSnapshot cbss = removeFromBlameStackIfEnabledAndReturnSnapshot(data);
			// The check is inclusive: with a threshold of 50, calls of 30 and 50 are counted and
			// 51 is not. The snapshot is taken first, so the blame stack is popped even for calls
			// that are not counted.
			if (data.getWallClockElapsedTimeAsInt() <= fThresholdInMillis)
			{
				ILongIntervalCounterDataAccumulator counter = (ILongIntervalCounterDataAccumulator) getDataAccumulator(data);
				if (!counter.IDataAccumulator_isShutOff())
				{
					counter.ILongIntervalCounterDataAccumulator_addSingleIncident(cbss);
				}
			}
		}
    }
}
