using System;
using System.Data;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.util.adt;
using com.melsabex.util.properties;


namespace com.melsabex.introscope.agent.sqlagent.hc2
{
	
	/// <summary>
	/// This tracer measures the amoung of time between a IDataReader being generated and that IDataReader
	/// being closed.  It is inteded to be attached to IDataReader.Close() and that is all.  Attaching this tracer
	/// to the constructions of IDataReaders will result in much instrumentation overhead, since the time constant
	/// for that method is low.
	/// </summary>
	public sealed class DataReaderCloseTimer : ASingleMetricTracerFactory
	{
		
		private readonly SQLAgentConfiguration fConfiguration;
		
		public DataReaderCloseTimer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, Object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject)
		{
			fConfiguration = SQLAgentConfiguration.getInstance(agent);
			// The factory turns itself off when metrics are disabled or only the average response
			// time metric should be reported.
			bShutOff = fConfiguration.isMetricsTurnedOff() || fConfiguration.shouldReportOnlyARTMetric();
		}
		
		public override void ITracer_startTrace(int tracerIndex, InvocationData data)
		{
			// We don't need to do anything since this is an (almost) non-reentrant tracer that deals with the finishTrace time.
		}

        private bool bShutOff = false;

		public override bool ITracerFactory_isShutoff()
		{
            return bShutOff;
		}
		protected override IDataAccumulator createDataAccumulator(String formattedMetricName)
		{
			if (formattedMetricName != null)
			{
				return getDataAccumulatorFactory().safeGetIntegerAverageDataAccumulator(formattedMetricName);
			}
			else
				return null;
		}




        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
		{
			// A null name means the reader has no creation record, as DataReaderNameFormatter
			// reports, so no timer is recorded.
			String metricName = formatParameterizedName(data);
			if (metricName != null)
			{
				IRepository repository = SQLTracerUtil.createTimerRespository(metricName, getDataAccumulatorFactory());
				if (repository != null)
				{
					long finishTime = data.getWallClockFinishTime();
					IDataReader reader = (IDataReader) data.getInvocationObject();
					// The elapsed time runs from the wall-clock finish of the Execute call that
					// produced the reader to the finish of this Close call.
					long generatedTime = DataReaderToSQLMappingTracer.getGeneratedTime(reader);
					SQLTracerUtil.updateTimerRepository(repository, generatedTime, finishTime);
				}
			}
		}
	}
}
