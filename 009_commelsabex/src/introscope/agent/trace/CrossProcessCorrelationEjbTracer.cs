/*
 * Sets up and tears down cross-process correlation data around EJB calls through the platform
 * helper returned by CrossProcessDataHelper. On start it fetches the helper; on the platform type
 * 0 path it also claims a per-thread flag, so that only the instance that claimed it does that
 * path's teardown. It then initializes the helper and, once current correlation data is obtained,
 * records that a context was acquired and propagates the sequence id. On finish, only an instance
 * that acquired a context tears it down. The thread-local flag and the feedback channel are static
 * and shared; the two bool fields belong to each instance.
 */
using System;
using NameNotFoundException = System.Exception;
using com.melsabex.dotnetglue.java;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;

namespace com.melsabex.introscope.agent.trace
{
	public class CrossProcessCorrelationEjbTracer : ASingleInstanceTracerFactory
	{
		/// <summary>
		/// The platform type value that selects the per-thread claim-and-teardown path in both
		/// start and finish.
		/// </summary>
		private const int kWlsPlatformType = 0;

		public CrossProcessCorrelationEjbTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, Object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject)
		{
			// The field is static, so every new instance overwrites the channel used by all
			// instances.
			fFeedback = agent.IAgent_getModuleFeedback();
		}
		public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
		{
			if (fHasAcquiredCorrelationContext)
			{
				// Cleared first, so a second finish without a fresh successful start does nothing.
				fHasAcquiredCorrelationContext = false;
				IPlatformCrossProcessDataHelper ejbCorrelationDataHelper = null;
				try
				{
					ejbCorrelationDataHelper = CrossProcessDataHelper.getInstance().getValidEjbCrossProcessHelper();
				}
				catch (NameNotFoundException ne)
				{
					// A failed lookup is logged and leaves the helper null, so no teardown happens
					// for this finish.
					fFeedback.error(ne);
				}
				if (ejbCorrelationDataHelper != null)
				{
					if (ejbCorrelationDataHelper.getPlatformType() == kWlsPlatformType)
					{
						// Only the instance that claimed the thread flag on start tears down and
						// releases the flag; the others just log.
						if (fWeblogicContext)
						{
							// per thread weblogic CorrelationData captured by tracer.
							ejbCorrelationDataHelper.teardown(getModuleFeedback());
							weblogicCorrelationContext.setValue(new BooleanGlue(false));
							fWeblogicContext = false;
							if (fFeedback.isDebugEnabled())
							{
								fFeedback.debug("CorrelationTrace: weblogicContext calling teardown");
							}
						}
						else
						{
							if (fFeedback.isDebugEnabled())
							{
								fFeedback.debug("CorrelationTrace: weblogicContext Not calling teardown since this is not the first executed tracer");
							}
						}
						// Returning here means type 0 never reaches the general teardown below.
						return;
					}
					if (fFeedback.isDebugEnabled())
					{
						fFeedback.debug("CorrelationTrace: websphereContext calling teardown");
					}
					// For every other platform type, teardown runs on each finish that follows an
					// acquired context.
					ejbCorrelationDataHelper.teardown(getModuleFeedback());
				}
			}
		} //ITracer_finishTrace
		public override void ITracer_startTrace(int tracerIndex, InvocationData data)
		{
			IPlatformCrossProcessDataHelper ejbCorrelationDataHelper = null;
			try
			{
				ejbCorrelationDataHelper = CrossProcessDataHelper.getInstance().getValidEjbCrossProcessHelper();
			}
			catch (NameNotFoundException)
			{
				// On start a failed lookup is only debug-logged, and the rest of the method is
				// skipped because the helper stays null.
				fFeedback.debug("CorrelationTrace: NameNotFoundException occurs when calling getValidEjbCrossProcessHelper() in ITracer_startTrace.");
			}
			if (ejbCorrelationDataHelper != null)
			{
				if (ejbCorrelationDataHelper.getPlatformType() == kWlsPlatformType)
				{
					// Claims the flag only if no tracer on this thread holds it; the claiming
					// instance is marked through fWeblogicContext so its finish does the teardown.
					if (!((BooleanGlue)weblogicCorrelationContext.getValue()).booleanValue())
					{
						// per thread weblogic CorrelationData captured by tracer.
						weblogicCorrelationContext.setValue(new BooleanGlue(true));
						fWeblogicContext = true;
					}
				}
				bool traceCurrentProcess = false;
				SharedCrossProcessData data2 = getAgent().IAgent_getComponentTracer().getCrossProcessDataCache();
				traceCurrentProcess = true;
				if (traceCurrentProcess)
				{
					if (fFeedback.isDebugEnabled())
					{
						fFeedback.debug("CorrelationTrace: currentTrace is marked for propagation");
					}
					bool result = ejbCorrelationDataHelper.initialize(getModuleFeedback());
					if (fFeedback.isDebugEnabled())
					{
						fFeedback.debug("CorrelationTrace: initialize status was " + result.ToString());
					}
					if (result)
					{
						SharedCrossProcessData corrData = ejbCorrelationDataHelper.getCurrentCrossProcessData(true, fFeedback);
						if (corrData != null)
						{
							// Set only when initialize succeeded and current data exists, which
							// gates all teardown in ITracer_finishTrace.
							fHasAcquiredCorrelationContext = true;
							if (fFeedback.isDebugEnabled())
							{
								fFeedback.debug("CorrelationTracer: calling incrementAndpropagate");
							}
							// Data flagged as first in the process is not incremented or
							// propagated.
							if (!corrData.isFirstInProcessFlag())
							{
								ejbCorrelationDataHelper.incrementAndPropagateSequenceId(getAgent().IAgent_getModuleFeedback());
							}
						}
					}
				}
			}
		} //ITracer_startTrace
		public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
		{
			return ReentrancyLevel.kInstance;
		}
		public override bool ITracerFactory_isShutoff()
		{
			return false;
		}
		private static ThreadLocalGlue weblogicCorrelationContext;
		private bool fWeblogicContext;
		private bool fHasAcquiredCorrelationContext;
		/// <summary>
		/// Starts each thread with the flag false, so the first start on a thread can claim it.
		/// </summary>
		internal class AnonymousClassThreadLocal : ThreadLocalGlue
		{
			protected override object initialValue()
			{
				return BooleanGlue.kFalse;
			}
		}
		private static com.melsabex.util.feedback.IModuleFeedbackChannel fFeedback;
		/// <summary>
		/// Runs once per type, so all instances share this single thread-local.
		/// </summary>
		static CrossProcessCorrelationEjbTracer()
		{
			weblogicCorrelationContext = new AnonymousClassThreadLocal();
		}
	}
}
