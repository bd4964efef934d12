using System;
using com.melsabex.introscope.agent.blame;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.properties;
using com.melsabex.dotnetglue.java.lang;

namespace com.melsabex.introscope.agent.trace
{
	/// <summary>
	/// A blame point tracer for frontend components. It skips configured classes and stops once a
	/// frontend is present.
	/// </summary>
	public class FrontendTracer : BlamePointTracer
	{
		private const string kIsFrontendUnless = "is.frontend.unless";
		private SetGlue fIsFrontendUnless;
		private static readonly string kFrontendsCategoryPrefix;
		private bool isSkippedClass_Renamed_Field;

		public FrontendTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, Object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject)
		{
			string csv = getParameter(kIsFrontendUnless);
			// Comma-separated class names, trimmed. Compared against full runtime type names in
			// startTrace.
			fIsFrontendUnless = com.melsabex.util.StringUtils.parseAndTrimListToSet(csv, ",");
		}

		protected internal virtual SetGlue getClassesToSkip()
		{
			return fIsFrontendUnless;
		}

		protected internal virtual void setSkippedClass()
		{
			isSkippedClass_Renamed_Field = true;
		}


		protected internal virtual bool isSkippedClass()
		{
			return isSkippedClass_Renamed_Field;
		}


		protected internal virtual bool hasFrontend()
		{
			return getComponentTracer().hasFrontend();
		}

		protected internal override string getFrontendNameForComponent(string rootName)
		{
			// For example, "Apps|Shop" becomes "Frontends|Apps|Shop".
			return kFrontendsCategoryPrefix + rootName;
		}

		protected internal override void addComponentToBlameStack(string component, InvocationData data)
		{
			// The base adds the component first, so the stack fetched without creation already
			// contains it before it is marked as the frontend.
			base.addComponentToBlameStack(component, data);
			IBlameStack blameStack = data.getStack(getComponentTracer(), false);
			getComponentTracer().setFrontend(blameStack, component);
		}

		protected internal override string getComponentName(InvocationData data)
		{
			return getFrontendNameForComponent(formatParameterizedName(data));
		}

		protected internal virtual void doStartFrontendTrace(int tracerIndex, InvocationData data, string component)
		{
			doStartBlamePointTrace(tracerIndex, data, component);
		}

		protected internal virtual void doFinishFrontendTrace(int tracerIndex, InvocationData data, string component)
		{
			doFinishBlamePointTrace(tracerIndex, data, component);
		}

		public override void ITracer_startTrace(int tracerIndex, InvocationData data)
		{
			Object invocationObject = data.getInvocationObject();

			// Uses the runtime type of the invocation object when one exists, and falls back to
			// the probe class name for static calls.
			string className = (invocationObject == null ? data.getProbeInformation().getProbeIdentification().getProbeClassName() : invocationObject.GetType().FullName);

			if (getClassesToSkip().contains(className))
			{
				// Once set on this instance, isDisabled makes every later finishTrace return
				// early.
				isSkippedClass_Renamed_Field = true;
				return;
			}

			base.ITracer_startTrace(tracerIndex, data);
		}

		public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
		{
			if (isDisabled())
			{
				return;
			}
			base.ITracer_finishTrace(tracerIndex, data);
			// Reads the component name recorded at this index by the start path.
			string component = data.getComponentNameAt(tracerIndex);

			getComponentTracer().frontBoundaryPopped(component);
		}

		public override bool ITracerFactory_isShutoff()
		{
			// The factory reports itself shut off whenever the component tracer already has a
			// frontend.
			return hasFrontend();
		}

		protected internal virtual bool isDisabled()
		{
			return isSkippedClass_Renamed_Field;
		}

		protected internal override com.melsabex.introscope.agent.stat.IIntegerAggregatingDataAccumulator createTimerDataAccumulator(string formattedMetricName)
		{
			return getDataAccumulatorFactory().safeGetFrontendIntegerAverageDataAccumulator(formattedMetricName);
		}

		protected internal override com.melsabex.introscope.agent.stat.ILongIntervalCounterDataAccumulator createPerIntervalDataAccumulator(string formattedMetricName)
		{
			return getDataAccumulatorFactory().safeGetFrontendLongIntervalCounterDataAccumulator(formattedMetricName);
		}

		protected internal override com.melsabex.introscope.agent.stat.IIntegerFluctuatingCounterDataAccumulator createConcurrentInvocationDataAccumulator(string formattedMetricName)
		{
			return getDataAccumulatorFactory().safeGetFrontendIntegerFluctuatingCounterDataAccumulator(formattedMetricName);
		}

		protected internal override com.melsabex.introscope.agent.stat.ILongIntervalCounterDataAccumulator createErrorsDataAccumulator(string formattedMetricName)
		{
			return getDataAccumulatorFactory().safeGetFrontendLongIntervalCounterDataAccumulator(formattedMetricName);
		}

		protected internal override com.melsabex.introscope.agent.stat.IIntegerFluctuatingCounterDataAccumulator createStallsDataAccumulator(string formattedMetricName)
		{
			return getDataAccumulatorFactory().safeGetFrontendIntegerAggregatingFluctuatingCounterDataAccumulator(formattedMetricName);
		}
		static FrontendTracer()
		{
			// Prefix used by getFrontendNameForComponent to group frontend metrics.
			kFrontendsCategoryPrefix = "Frontends|";
		}
	}
}
