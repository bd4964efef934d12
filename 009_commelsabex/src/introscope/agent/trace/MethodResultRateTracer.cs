/*
 * Turns a traced method's numeric return value into a batch of incidents on an integer rate
 * accumulator. The start hook adds the call to the blame stack. At finish the call is removed from
 * the blame stack, and the returned number is added as that many incidents with the snapshot.
 */
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.agent.transformer.@dynamic;
using com.melsabex.introscope.stat.blame;
using com.melsabex.util.properties;
using com.melsabex.util.thread;
using com.melsabex.wilyassert;

namespace com.melsabex.introscope.agent.trace
{
    public class MethodResultRateTracer : ASingleMetricTracerFactory
    {
        public MethodResultRateTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject)
            : base(agent, parameters, probe, sampleTracedObject)
        {
        }

        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
            addToBlameStackIfEnabled(data);
        }

        protected internal override IDataAccumulator createDataAccumulator(string formattedMetricName)
        {
            IDataAccumulator accumulator = getDataAccumulatorFactory().safeGetIntegerRateDataAccumulator(formattedMetricName);
            return accumulator;
        }

        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
            // The blame entry is removed first, so every early return below still leaves the blame
            // stack balanced.
            BlameStackSnapshot blameStackSnapshot = removeFromBlameStackIfEnabledAndReturnSnapshot(data);
            IIntegerRateDataAccumulator integerRateDataAccumulator = (IIntegerRateDataAccumulator)
                getDataAccumulator(data);
            if (!integerRateDataAccumulator.IDataAccumulator_isShutOff())
            {
                // Only methods with an available result can be counted; in the other case the code
                // asserts and records nothing.
                if (data.hasMethodResultAvailable())
                {
                    object o = data.getInvocationReturnValueAsObject();
                    // A null return value adds nothing and raises no assertion.
                    if (o == null)
                    {
                        return;
                    }
                    if (o is NumberGlue)
                    {
                        // The number is cut down to its int value and added as one batch; a return
                        // of 5 adds 5 incidents in a single call.
                        integerRateDataAccumulator.IIntegerRateDataAccumulator_addBatchIncidents(((NumberGlue)o).intValue(), blameStackSnapshot);
                        return;
                    }
                    // A non-numeric return value asserts and records nothing.
                    Assertion.melsabexAssert("Instrumented method return value is not a Number");
                }
                else
                {
                    Assertion.melsabexAssert("Instrumented method has no return value");
                }
            }
        }
    }
}
