using System;

using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.util.properties;

using com.melsabex.introscope.agent.biztrxhttp.utilities;
using com.melsabex.introscope.spec.agent.beans.bizdef;
using com.melsabex.introscope.spec.agent.bizdef;
using com.melsabex.wilyassert;
using com.melsabex.util.text;
using com.melsabex.introscope.agent.biztrxhttp.definition;
using com.melsabex.introscope.agent.metric;
using com.melsabex.introscope.agent.trace.biz.trx;
using com.melsabex.introscope.spec.server;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.feedback;

namespace com.melsabex.introscope.agent.biztrxhttp.trace
{
	public class BizTrxHttpTracer:BizTrxAbstractTracer, ICacheableInvocationDataTracerFactory
	{
		/// <summary>
		/// A boxed counter lets each thread change its depth in place without setting the
		/// thread-local slot again.
		/// </summary>
		private sealed class MutableInteger
		{
			private int i;

			public MutableInteger(int initVal)
			{
				i = initVal;
			}

			public void  inc()
			{
				i++;
			}

			public void  dec()
			{
				i--;
			}

			public int getValue()
			{
				return i;
			}

			public void  clear()
			{
				i = 0;
			}
		}

		/// <summary>
		/// It is set when the constructor fails to load the bizdef support, and after that both
		/// trace methods return before doing any work.
		/// </summary>
		internal bool fShutoff = false;
		internal IBizDefSupportBean fBizDefSupport;
		private static ThreadLocalGlue sStackDepthLocal;
					
		public BizTrxHttpTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, System.Object sampleTracedObject):base(agent, parameters, probe, sampleTracedObject)
		{
			try
			{
				// Any exception here, including a failed cast to IBizDefSupportBean, takes the
				// catch path and shuts off this tracer instance.
				fBizDefSupport = (IBizDefSupportBean) getAgent().IAgent_getTracerAdministrator().loadTraceSupport("com.melsabex.introscope.agent.bizdef.BizDefAdministratorFactory", "").getTraceSupportInstance();
				fShutoff = false;
			}
			catch (Exception ex)
			{
				getAgent().IAgent_getModuleFeedback().warn(KBizHttpConstants.kBizHttpModule, "Tracer failed initialization");
				getAgent().IAgent_getModuleFeedback().verbose(KBizHttpConstants.kBizHttpModule, "Tracer failed initialization", ex);
				fShutoff = true;
			}
		}

		public override void  ITracer_startTrace(int tracerIndex, InvocationData data)
		{
			MutableInteger sStackDepth = (MutableInteger) sStackDepthLocal.getValue();
			// The counter rises before the shutoff check and falls before the same check in
			// finish, so it stays balanced even when the tracer is off. For nested calls the
			// depths go 1 (work), 2 (skip), 1 (skip), 0 (work).
			sStackDepth.inc();
			if (sStackDepth.getValue() > 1)
			{
				return ;
			}
			try
			{
				if (fShutoff)
					return ;

				IBizTrx bizTrx = fBizDefSupport.getBusinessTransactionComponent(data, true);
				// The flag is read only after the support call; when the flag is absent, neither
				// branch runs and no metrics start.
				BooleanGlue bizDefIdentified = (BooleanGlue) data.get_Renamed("introscope.agent.bizDefIdentified");
				if (bizDefIdentified != null && bizDefIdentified.Equals(BooleanGlue.kTrue))
				{
					if (bizTrx != null)
					{
						createBizTrxMetricsAtStart(bizTrx, tracerIndex, data);
					}
				}
				else if (bizDefIdentified != null && bizDefIdentified.Equals(BooleanGlue.kFalse))
				{
					
					// Finish reads back the stored instance; the second instance passed below
					// gives the same full name, since every instance gives the same full name.
					data.put("BusinessMetricResourceKey", new GenericBizTrxHttpDef());
					createNoBizTrxMetricsAtStart(new GenericBizTrxHttpDef(), tracerIndex, data);
				}
			}
			catch (System.Exception t)
			{
				getModuleFeedback().error(KBizHttpConstants.kBizHttpModule, t.Message);
                getModuleFeedback().debug(t);
			}
		}
		
		public override void  ITracer_finishTrace(int tracerIndex, InvocationData data)
		{
			MutableInteger sStackDepth = (MutableInteger) sStackDepthLocal.getValue();
			sStackDepth.dec();
			// Only a finish that brings the depth back to 0 continues, which pairs it with the
			// outermost start.
			if (sStackDepth.getValue() > 0)
			{
				return ;
			}
			if (fShutoff)
				return ;

			BooleanGlue bizDefIdentified = (BooleanGlue) data.get_Renamed("introscope.agent.bizDefIdentified");
			// already identified
			if (bizDefIdentified != null && bizDefIdentified.Equals(BooleanGlue.kTrue))
			{
				IBizTrx bizTrx = (IBizTrx) data.get_Renamed("BusinessTrxData");
				if (bizTrx != null)
				{
					completeBizTrxMetricsAtFinish(tracerIndex, data);
				}
			}
			// undecided up to this point
			else if (bizDefIdentified != null && bizDefIdentified.Equals(BooleanGlue.kFalse))
			{
				try
				{
					// Passing false here, unlike true at start, asks the support again now that
					// the invocation has run.
					IBizTrx updatedBizTrx = fBizDefSupport.getBusinessTransactionComponent(data, false);
					if (updatedBizTrx != null)
					{
						createBizTrxMetricsAtFinish(updatedBizTrx, tracerIndex, data);
					}
					else
					{
						completeNoMetricsAtFinish(tracerIndex, data);
					}
				}
				catch (System.Exception t)
				{
					getModuleFeedback().error(KBizHttpConstants.kBizHttpModule, t.Message);
					getModuleFeedback().debug(t);
				}
			}
		}

		protected internal virtual void  createNoBizTrxMetricsAtStart(IBizTrx bizTrx, int tracerIndex, InvocationData data)
		{
			String resourceName = bizTrx.getBizFullName();

			doStartBlamePointTraceSimpleLite(tracerIndex, data, resourceName);
		}
				
		protected internal virtual void  createBizTrxMetricsAtStart(IBizTrx bizTrx, int tracerIndex, InvocationData data)
		{
			if (getModuleFeedback().isVerboseEnabled(KBizHttpConstants.kBizHttpModule))
			{
				getModuleFeedback().verbose(KBizHttpConstants.kBizHttpModule, getStringLocalizer().IStringLocalizer_getLocalizedString("BizHttp_Building_BizCentricMetrics"));
			}

			String resourceName = getComponentName(data);

			BlamePointTracer.DataAccumulatorGroup accGroup = getAccumulatorGroup(resourceName);

			// A group without a concurrent-invocation accumulator is reset before the blame-point
			// trace starts on it.
			if (accGroup.concurrentInvocationAccumulator == null)
			{
				resetAccumulatorGroup(resourceName);
			}
			doStartBlamePointTrace(tracerIndex, data, resourceName);
			if (getModuleFeedback().isVerboseEnabled(KBizHttpConstants.kBizHttpModule))
			{
				getModuleFeedback().verbose(KBizHttpConstants.kBizHttpModule, getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("BizHttp_BizCentricMetrics_Equals", resourceName));
			}
		}

		protected internal virtual void  completeBizTrxMetricsAtFinish(int tracerIndex, InvocationData data)
		{
			String resourceName = getComponentName(data);
			doFinishBlamePointTrace(tracerIndex, data, resourceName);
		}
		
		protected internal virtual void  completeNoMetricsAtFinish(int tracerIndex, InvocationData data)
		{
			IBizTrx bizTrx = (IBizTrx) data.get_Renamed("BusinessMetricResourceKey");
			String resourceName = bizTrx.getBizFullName();
			doFinishBlamePointTraceNoMatch(tracerIndex, data, resourceName);
		}
		
		protected internal virtual void  createBizTrxMetricsAtFinish(IBizTrx updatedBizTrx, int tracerIndex, InvocationData data)
		{
			// get the bizTrx from start of invocation
			IBizTrx bizTrx = (IBizTrx) data.get_Renamed("BusinessMetricResourceKey");
			Assertion.melsabexAssert(bizTrx != null);

			if (getModuleFeedback().isVerboseEnabled(KBizHttpConstants.kBizHttpModule))
			{
				getModuleFeedback().verbose(KBizHttpConstants.kBizHttpModule, getStringLocalizer().IStringLocalizer_getLocalizedString("BizHttp_Building_BizCentricMetrics"));
			}
			// If the initial check for identifying bizTrx returns no bizTrx (doIdentifyDef, identify is false)
			// We then need to create the BIT and other metrics start event
			if (updatedBizTrx != null)
			{
				String resourceName = getComponentName(data);
				checkForErrors(resourceName, data);
				
				doFinishBlamePointTraceSimpleLite(tracerIndex, data, resourceName,  bizTrx.getBizFullName());
		
				if (getModuleFeedback().isVerboseEnabled(KBizHttpConstants.kBizHttpModule))
				{
					getModuleFeedback().verbose(KBizHttpConstants.kBizHttpModule, getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("BizHttp_BizCentricMetrics_Equals", resourceName));
				}
			}
		}
		
		public virtual bool canCacheInvocationData()
		{
			return true;
		}

		public virtual bool canCacheTracerInstances()
		{
			return true;
		}

		public virtual bool canCacheComponentNames()
		{
			// In reality these blamepoint tracers should be empty of any sort of state
			// and we may well be able to cache the names. Beware of when we introduce CSIs.
			return false;
		}

		/// <summary>
		/// The thread-local is created once per class, before any instance traces.
		/// </summary>
		static BizTrxHttpTracer()
		{
			sStackDepthLocal = new AnonymousClassThreadLocal();
		}

		internal class AnonymousClassThreadLocal : ThreadLocalGlue
		{
			/// <summary>
			/// Each thread's first read gets its own counter starting at zero.
			/// </summary>
			protected override System.Object initialValue()
			{
				return new MutableInteger(0);
			}
		}
	}
}
