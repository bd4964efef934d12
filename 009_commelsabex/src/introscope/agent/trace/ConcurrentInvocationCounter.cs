/*
 * Counts how many calls of a probed method are in progress at the same moment, incrementing a
 * fluctuating integer counter when a trace starts and decrementing it when the trace finishes.
 * When caching is possible, the constructor resolves one accumulator from the formatted name, and
 * the factory itself serves as the tracer for every invocation. Otherwise allocateTracer builds an
 * accumulator per invocation from the parameterized name. It then either stores that accumulator
 * in the InvocationData and returns this, so that start and finish fetch it back, or wraps it in a
 * private Counter. Start and finish must be paired, or the count drifts.
 */
using IIntegerFluctuatingCounterDataAccumulator = com.melsabex.introscope.agent.stat.IIntegerFluctuatingCounterDataAccumulator;
using ComponentTracer = com.melsabex.introscope.agent.blame.ComponentTracer;

namespace com.melsabex.introscope.agent.trace
{
	public class ConcurrentInvocationCounter : ABundledTracerFactory, ITracer
	{
		public ConcurrentInvocationCounter(IAgent agent, com.melsabex.util.properties.AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject)
		{
			// Computed once here and returned unchanged by ITracerFactory_getReentrancyLevel, with
			// kNone passed as the argument.
			fReentrancyLevel = calculateReentrancyLevel(ReentrancyLevel.kNone);
			fDataAccumulator = cacheDataAccumulator();
		}

		private com.melsabex.introscope.agent.stat.IIntegerFluctuatingCounterDataAccumulator cacheDataAccumulator()
		{
			// A null result is the signal every other method checks to take the per-invocation
			// path instead of the shared accumulator.
			if (canUseCaching())
			{
				return createDataAccumulator(getFormattedName());
			}
			return null;
		} //cacheDataAccumulator

		protected internal com.melsabex.introscope.agent.stat.IIntegerFluctuatingCounterDataAccumulator createDataAccumulator(string formattedMetricName)
		{
			return getDataAccumulatorFactory().safeGetIntegerFluctuatingCounterDataAccumulator(formattedMetricName);
		} //createDataAccumulator

		//------------------------------------- Public
		public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
		{
			return fReentrancyLevel;
		}

		public override bool ITracerFactory_isShutoff()
		{
			// Without a cached accumulator the factory never reports itself shut off.
			return fDataAccumulator != null && fDataAccumulator.IDataAccumulator_isShutOff();
		}

		public override ITracer ITracerFactory_allocateTracer(int tracerIndex, InvocationData data)
		{
			if (fDataAccumulator != null)
			{
				return this;
			}
			com.melsabex.introscope.agent.stat.IIntegerFluctuatingCounterDataAccumulator accumulator = createDataAccumulator(formatParameterizedName(data));
			// If the data accepted the accumulator, this factory acts as the tracer and reads the
			// accumulator back from the same data; otherwise a dedicated Counter carries it.
			if (data.storeConcurrentInovocationCounter(accumulator))
			{
				return this;
			}
			return new Counter(accumulator);
		}

		public void ITracer_startTrace(int tracerIndex, InvocationData data)
		{
			if (fDataAccumulator != null)
			{
				fDataAccumulator.IIntegerFluctuatingCounterDataAccumulator_increment();
			}
			else
			{
				// Depends on allocateTracer having stored the accumulator in this same
				// InvocationData; start and finish must see the same data object to hit the same
				// counter.
				IIntegerFluctuatingCounterDataAccumulator accumulator = data.retrieveConcurrentInvocationCounter();
				accumulator.IIntegerFluctuatingCounterDataAccumulator_increment();
			}
		}

		public void ITracer_finishTrace(int tracerIndex, InvocationData data)
		{
			if (fDataAccumulator != null)
			{
				fDataAccumulator.IIntegerFluctuatingCounterDataAccumulator_decrement();
			}
			else
			{
				IIntegerFluctuatingCounterDataAccumulator accumulator = data.retrieveConcurrentInvocationCounter();
				accumulator.IIntegerFluctuatingCounterDataAccumulator_decrement();
			}
		}

		/// <summary>
		/// Nothing is pooled: the tracer handed out is either this factory or a Counter that holds
		/// only its accumulator.
		/// </summary>
		public override void ITracerFactory_releaseTracer(int tracerIndex, ITracer tracer)
		{
		}

		private ReentrancyLevel fReentrancyLevel;
		private com.melsabex.introscope.agent.stat.IIntegerFluctuatingCounterDataAccumulator fDataAccumulator;

		/// <summary>
		/// Holds the logic of the tracer so tracers can be bundled
		/// </summary>
		private sealed class Counter : ITracer
		{
			/// <summary>
			/// The accumulator is fixed per Counter, so each allocated Counter increments and
			/// decrements only the counter it was built with.
			/// </summary>
			public Counter(com.melsabex.introscope.agent.stat.IIntegerFluctuatingCounterDataAccumulator accumulator)
			{
				fAccumulator = accumulator;
			} //Counter

			public void ITracer_startTrace(int tracerIndex, InvocationData data)
			{
				fAccumulator.IIntegerFluctuatingCounterDataAccumulator_increment();
			} //ITracer_startTrace

			public void ITracer_finishTrace(int tracerIndex, InvocationData data)
			{
				fAccumulator.IIntegerFluctuatingCounterDataAccumulator_decrement();
			} //ITracer_finishTrace

			private com.melsabex.introscope.agent.stat.IIntegerFluctuatingCounterDataAccumulator fAccumulator;
		} //Counter
	} //ConcurrentInvocationCounter
}
