using System;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.util.properties;

namespace com.melsabex.introscope.agent.trace.hc2
{
	/// <summary>
	/// The blame point of a frontend in the high-concurrency transaction structure: its elements
	/// are frontend elements, its components sit under "Frontends|", and calls on the classes of
	/// its "is.frontend.unless" parameter are skipped. The classic tracer of the same name is
	/// trace.FrontendTracer.
	/// </summary>
	public class FrontendTracer : BlamePointTracer
	{
		private const string kIsFrontendUnless = "is.frontend.unless";
		private const string kFrontendsCategoryPrefix = "Frontends|";
		private SetGlue fIsFrontendUnless;
		private bool fIsSkippedClass;

		public FrontendTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, Object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject)
		{
			// Comma-separated class names, trimmed; compared against full runtime type names.
			fIsFrontendUnless = com.melsabex.util.StringUtils.parseAndTrimListToSet(getParameter(kIsFrontendUnless), ",");
		}

		protected internal virtual SetGlue getClassesToSkip()
		{
			return fIsFrontendUnless;
		}

		protected internal virtual void setSkippedClass()
		{
			fIsSkippedClass = true;
		}

		/// <summary>Once a skipped class was seen, every later finish of this tracer returns early.</summary>
		protected internal virtual bool isSkippedClass()
		{
			return fIsSkippedClass;
		}

		protected internal override int getBlameStatus()
		{
			return BlameTransactionElement.kFrontend;
		}

		public override string getComponentName(InvocationData data)
		{
			return kFrontendsCategoryPrefix + formatParameterizedName(data);
		}

		public override void ITracer_startTrace(int tracerIndex, InvocationData data)
		{
			Object invocationObject = data.getInvocationObject();
			// The runtime type of the invocation object, or the probe class for static calls.
			string className = (invocationObject == null ? data.getProbeInformation().getProbeIdentification().getProbeClassName() : invocationObject.GetType().FullName);
			if (getClassesToSkip().contains(className))
			{
				setSkippedClass();
				return;
			}
			base.ITracer_startTrace(tracerIndex, data);
		}

		public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
		{
			if (isSkippedClass())
			{
				return;
			}
			base.ITracer_finishTrace(tracerIndex, data);
		}
	}
}
