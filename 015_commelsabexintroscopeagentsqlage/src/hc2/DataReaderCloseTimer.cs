/*
 * Reports as an integer-average metric how long an IDataReader stayed open. The span runs from the
 * finish of the command call that produced the reader to the finish of the traced close call. The
 * metric name comes from formatParameterizedName, and when it is null nothing is recorded.
 */
using System;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.util;
using com.melsabex.util.feedback;
using com.melsabex.util.adt;
using com.melsabex.util.properties;
using System.Data;
using com.melsabex.introscope.agent;

namespace com.melsabex.introscope.agent.sqlagent.hc2
{
    public sealed class DataReaderCloseTimer : ASingleMetricTracerFactory
    {
        readonly private SQLAgentConfiguration fConfiguration;
        private bool bShutOff;


        public DataReaderCloseTimer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, Object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject)
        {
            fConfiguration = SQLAgentConfiguration.getInstance(agent);
            // Computed once: the tracer is off when metrics are turned off or only the ART metric
            // is to be reported. Later configuration changes do not alter it.
            bShutOff = fConfiguration.isMetricsTurnedOff() || fConfiguration.shouldReportOnlyARTMetric();
        }

        /// <summary>
        /// All timing uses finish times, so start does nothing.
        /// </summary>
        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
        }

        public override bool ITracerFactory_isShutoff()
        {
            return bShutOff;
        }

        protected override IDataAccumulator createDataAccumulator(string formattedMetricName)
        {
            // A null name yields no accumulator.
            if (formattedMetricName != null)
            {
                return getDataAccumulatorFactory().safeGetIntegerAverageDataAccumulator(formattedMetricName); ;
            }
            return null;
        }

        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
            string formattedMetricName = formatParameterizedName(data);

            if (formattedMetricName != null)
            {
                IRepository repository = SQLTracerUtil.createTimerRespository(formattedMetricName, getDataAccumulatorFactory());
                if (repository != null)
                {
                    long closeTime = data.getWallClockFinishTime();
                    // The traced object must be an IDataReader; any other type makes this cast
                    // throw InvalidCastException.
                    System.Data.IDataReader reader = (IDataReader)data.getInvocationObject();
                    // The execute time is the value DataReaderToSQLMappingTracer holds for this
                    // reader; it and the close time are both passed to
                    // SQLTracerUtil.updateTimerRepository.
                    long executeTime = DataReaderToSQLMappingTracer.getGeneratedTime(reader);
                    SQLTracerUtil.updateTimerRepository(repository, executeTime, closeTime);
                }
            }

        }
    }
}
