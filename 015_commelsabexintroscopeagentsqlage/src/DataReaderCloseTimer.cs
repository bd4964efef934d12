/*
 * At the end of each traced call on a data reader, records how long that reader has existed, as
 * one data point of an integer average metric. The start time comes from the record that
 * DataReaderToSQLMappingTracer stores when a command returns the reader, so that tracer must have
 * run on the command call first. Nothing is done at trace start.
 */
using System;
using System.Data;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.stat.blame;
using com.melsabex.util.properties;

namespace com.melsabex.introscope.agent.sqlagent
{

    public sealed class DataReaderCloseTimer : ASingleMetricTracerFactory
    {
        private readonly SQLAgentConfiguration fConfiguration;

        public DataReaderCloseTimer(IAgent agent, AttributeListing parameters, ProbeIdentification probe,
            Object sampleTracedObject)
            : base(agent, parameters, probe, sampleTracedObject)
        {
            fConfiguration = SQLAgentConfiguration.getInstance(agent);
        }

        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
        }

        /// <summary>
        /// A null formatted name gives no accumulator, and finishTrace treats that as out of scope.
        /// DataReaderNameFormatter yields a null name for a reader with no stored record.
        /// </summary>
        protected override IDataAccumulator createDataAccumulator(String formattedMetricName)
        {
            return formattedMetricName != null ?
                getDataAccumulatorFactory().safeGetIntegerAverageDataAccumulator(formattedMetricName) : null;
        }

        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
            IIntegerAverageDataAccumulator accumulator = (IIntegerAverageDataAccumulator) getDataAccumulator(data);
            // Note: if accumulator is null then metric is out of setup scope - no "duration" reporting
            if (accumulator != null && !((IDataAccumulator) accumulator).IDataAccumulator_isShutOff())
            {
                long finishTime = data.getWallClockFinishTime();
                IDataReader reader = (IDataReader) data.getInvocationObject();
                long readerGeneratedTime = DataReaderToSQLMappingTracer.getGeneratedTime(reader);
                // Example: a reader created at wall-clock 1000 whose traced call finished at 1250
                // gives a data point of 250. The difference of the two long times is narrowed to
                // int.
                int duration = (int) (finishTime - readerGeneratedTime);
                ((IIntegerAggregatingDataAccumulator) accumulator).IIntegerAggregatingDataAccumulator_recordDataPoint(duration, BlameStackSnapshot.kEmptyBlameStackSnapshot);
            }
        }
    }
}
