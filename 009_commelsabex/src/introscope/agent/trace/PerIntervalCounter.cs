/*
 * Counts how many times a probed method finishes in each interval. Starting a trace adds the
 * invocation to the blame stack when that is enabled. Finishing removes it and, if the invocation
 * passes the result filter, adds one incident with the blame stack snapshot to a long interval
 * counter accumulator for the formatted metric name.
 */
using System;
using IDataAccumulator = com.melsabex.introscope.agent.stat.IDataAccumulator;
using ILongIntervalCounterDataAccumulator = com.melsabex.introscope.agent.stat.ILongIntervalCounterDataAccumulator;
using BlameStackSnapshot = com.melsabex.introscope.stat.blame.BlameStackSnapshot;
using AttributeListing = com.melsabex.util.properties.AttributeListing;
namespace com.melsabex.introscope.agent.trace
{
	public class PerIntervalCounter:ASingleMetricTracerFactory
	{
		
		public PerIntervalCounter(IAgent agent, AttributeListing parameters, ProbeIdentification probe, Object sampleTracedObject)
			: base(agent, parameters, probe, sampleTracedObject)
		{
		}
		
		public override void  ITracer_startTrace(int tracerIndex, InvocationData data)
		{
			addToBlameStackIfEnabled(data);
		}

		protected internal override IDataAccumulator createDataAccumulator(System.String formattedMetricName)
		{
			 return getDataAccumulatorFactory().safeGetLongIntervalCounterDataAccumulator(formattedMetricName);
		}


        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
		{
			// The blame stack entry is removed before the filter check, so it is popped even for
			// invocations that are filtered out or whose accumulator is shut off.
			BlameStackSnapshot snapshot = removeFromBlameStackIfEnabledAndReturnSnapshot(data);
			if (invocationPassesResultFilter(data))
			{
				com.melsabex.introscope.agent.stat.ILongIntervalCounterDataAccumulator da = (ILongIntervalCounterDataAccumulator) getDataAccumulator(data);
				if (!da.IDataAccumulator_isShutOff())
				{
					da.ILongIntervalCounterDataAccumulator_addSingleIncident(snapshot);
				}
			}
		}
	}
}
