using com.melsabex.agent;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.blame;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.stat.blame;
using com.melsabex.util.properties;

namespace com.melsabex.introscope.agent.trace
{
	/// <summary>
	/// Provides simplified behavior for tracer factories that result in a single metric for
	/// each time a tracer is invoked. Metric information is only reported upon invocation
	/// of the start or finish trace methods.
	/// This includes behavior like caching formatted names on load.
	/// </summary>
	public abstract class ASingleMetricTracerFactory : ASingleInstanceTracerFactory
	{
		private ReentrancyLevel fReentrancyLevel;
		private bool fUseBlame;

		private IDataAccumulator fDataAccumulator;

		protected internal abstract IDataAccumulator createDataAccumulator(string formattedMetricName);

		public ASingleMetricTracerFactory(IAgent agent, AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject)
		{
			// Both values are computed once here. kNone and false are the defaults passed to the
			// calculate methods.
			fReentrancyLevel = calculateReentrancyLevel(ReentrancyLevel.kNone);
			fUseBlame = calculateUseBlame(false);
			fDataAccumulator = cacheDataAccumulator();
		}

		private IDataAccumulator cacheDataAccumulator()
		{
			// An accumulator is only precreated when caching is allowed. Otherwise
			// fDataAccumulator stays null.
			if (canUseCaching())
			{
				return createDataAccumulator(getFormattedName());
			}
			return null;
		}

		public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
		{
			return fReentrancyLevel;
		}

		public override bool ITracerFactory_isShutoff()
		{
			// With no cached accumulator this always reports not shut off.
			return fDataAccumulator != null && fDataAccumulator.IDataAccumulator_isShutOff();
		}

		protected internal bool useBlame()
		{
			return fUseBlame;
		}

		protected internal void addToBlameStackIfEnabled(InvocationData data)
		{
			if (useBlame())
			{
				string blamePtString = formatParameterizedResource(data);
				// A null resource name means nothing is pushed, and the matching remove also skips
				// it.
				if (blamePtString != null)
				{
					IBlameStack blameStack = data.getStack(getComponentTracer(), true);
					getComponentTracer().addComponent(blameStack, blamePtString, data);
				}
			}
		}

		protected internal void removeFromBlameStackIfEnabled(InvocationData data)
		{
			if (useBlame())
			{
				string blamePtString = formatParameterizedResource(data);
				if (blamePtString != null)
				{
					ComponentTracer componentTracer = getComponentTracer();
					IBlameStack blameStack = data.getStack(componentTracer, false);
					componentTracer.removeComponent(blameStack, blamePtString);
				}
			}
		}

		protected internal BlameStackSnapshot addToBlameStackIfEnabledAndReturnSnapshot(InvocationData data)
		{
			if (useBlame())
			{
				ComponentTracer componentTracer = getComponentTracer();
				IBlameStack blameStack = data.getStack(componentTracer, false);
				string blamePtString = formatParameterizedResource(data);
				// The snapshot is taken before pushing, so it holds only the callers and not this
				// resource.
				BlameStackSnapshot snapshot = componentTracer.getSnapshot(blameStack, blamePtString);

				if (blamePtString != null)
				{
					blameStack = data.getStack(componentTracer, true);
					componentTracer.addComponent(blameStack, blamePtString, data);
				}

				return snapshot;
			}
			return BlameStackSnapshot.kEmptyBlameStackSnapshot;
		}

		protected internal BlameStackSnapshot removeFromBlameStackIfEnabledAndReturnSnapshot(InvocationData data)
		{
			if (useBlame())
			{
				ComponentTracer componentTracer = getComponentTracer();
				IBlameStack blameStack = data.getStack(componentTracer, false);
				string blamePtString = formatParameterizedResource(data);

				if (blamePtString != null)
				{
					componentTracer.removeComponent(blameStack, blamePtString);
				}

				// The snapshot is taken after popping, which matches the one taken at add time.
				return componentTracer.getSnapshot(blameStack, blamePtString);
			}
			return BlameStackSnapshot.kEmptyBlameStackSnapshot;
		}

		/// <summary>
		/// Provided as a convenience, since many subclasses will only have to define how to create
		/// a data accumulator from a formatted parameterized name.
		/// </summary>
		protected internal IDataAccumulator getDataAccumulator(InvocationData data)
		{
			return getDataAccumulator(formatParameterizedName(data));
		}

		/// <summary>
		/// Access the data accumulator by name.
		/// Allows subclasses to process information from the invocation data and perform
		/// their own caching, even when the formatted name might not yet be available
		/// (possible at runtime).
		/// </summary>
		protected internal IDataAccumulator getDataAccumulator(string name)
		{
			// A new lookup is made on every call. No result is kept here.
			return createDataAccumulator(name);
		}
	}
}
