/*
 * Traces web part calls as blame-point transactions and attaches SharePoint context values to each
 * transaction element. ITracer_startTrace checks the formatted name with the same rejection rules
 * as SPWebPartARTTracer and flags rejected invocations. Otherwise it registers this object as the
 * parameter callback before the base start, and ITracer_finishTrace skips flagged invocations.
 * IInvocationDataParameterCallback_addParameters copies the site, page, web part and list values
 * stored on the invocation into the parameter map. constructTransactionElement builds elements
 * that hold no repositories of their own.
 */
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.introscope.agent.trace.hc2;
using BlamePointTracer = com.melsabex.introscope.agent.trace.hc2.BlamePointTracer;
using com.melsabex.powerpack.SharePoint.agent.extensions.nameformatter.logger;
using com.melsabex.powerpack.SharePoint.agent.extensions.nameformatter.trace;
using com.melsabex.util.properties;
using System;
namespace com.melsabex.powerpack.SharePoint.agent.extensions.tracer.hc2
{
	public class SPWebPartTransactionTracer : BlamePointTracer, IInvocationDataParameterCallback
	{
		public SPWebPartTransactionTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, global::System.Object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject)
		{
			// Computed once and returned unchanged by ITracerFactory_getReentrancyLevel.
			fReentrancyLevel = calculateReentrancyLevel(ReentrancyLevel.kNone);
		}
		public override void ITracer_startTrace(int tracerIndex, InvocationData data)
		{
			// Cleared first so ITracer_finishTrace always has a flag to cast.
			data.put(Kconstants_Feilds.kTracerInvalidFlag, Kconstants_Feilds.kFALSE);
			string text = string.Intern(base.formatParameterizedName(data));
			// A rejected name flags the invocation and returns before any callback, component name
			// or start time is set.
			if (string.IsNullOrEmpty(text) || text.Contains(Kconstants_Feilds.kDoublePipe) || text.Contains(Kconstants_Feilds.kFOpenBrace) || text.Contains(Kconstants_Feilds.kColon) || text.Contains(Kconstants_Feilds.kPipeColon))
			{
				data.put(Kconstants_Feilds.kTracerInvalidFlag, Kconstants_Feilds.kTRUE);
				return;
			}
			// Registers this instance as the invocation's parameter callback, which supplies the
			// context values gathered in IInvocationDataParameterCallback_addParameters.
			data.setParameterCallback(this);
			data.setComponentNameAt(text, tracerIndex);
			base.doStartBlamePointTrace(tracerIndex, data);
		}
		public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
		{
			bool flag = (bool)data.get_Renamed(Kconstants_Feilds.kTracerInvalidFlag);
			if (flag)
			{
				if (SPLogger.Logger.isDebugEnabled())
				{
					SPLogger.Logger.debug(SPLogger.Module, "SPWebPartTransactionTracer: InvalidFlag is Set. Exiting ITracer_finishTrace");
				}
				return;
			}
			// Only valid invocations reach the base finish, which pairs with the base start called
			// in ITracer_startTrace.
			base.ITracer_finishTrace(tracerIndex, data);
		}
		public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
		{
			return fReentrancyLevel;
		}
		public override bool ITracerFactory_isShutoff()
		{
			// This tracer never reports itself as shut off.
			return false;
		}
		public void IInvocationDataParameterCallback_addParameters(InvocationData data, MapGlue parameters)
		{
			string siteCollectionName = (string)data.get_Renamed(Kconstants_Feilds.kSiteCollectionNameKey);
			string siteName = (string)data.get_Renamed(Kconstants_Feilds.kSiteNameKey);
			string pageName = (string)data.get_Renamed(Kconstants_Feilds.kPageNameKey);
			string webPartClassName = (string)data.get_Renamed(Kconstants_Feilds.kWebPartClassNameKey);
			string webPartName = (string)data.get_Renamed(Kconstants_Feilds.kWebPartNameKey);
			string listName = (string)data.get_Renamed(Kconstants_Feilds.kListNameKey);
			// Missing values for the first five keys become empty strings, so those five
			// parameters are always present; the list name is added only when it has a value.
			if (string.IsNullOrEmpty(siteCollectionName))
			{
				siteCollectionName = string.Empty;
			}
			if (string.IsNullOrEmpty(siteName))
			{
				siteName = string.Empty;
			}
			if (string.IsNullOrEmpty(pageName))
			{
				pageName = string.Empty;
			}
			if (string.IsNullOrEmpty(webPartClassName))
			{
				webPartClassName = string.Empty;
			}
			if (string.IsNullOrEmpty(webPartName))
			{
				webPartName = string.Empty;
			}
			parameters.put(Kconstants_Feilds.kSiteCollectionName, siteCollectionName);
			parameters.put(Kconstants_Feilds.kSiteName, siteName);
			parameters.put(Kconstants_Feilds.kPageName, pageName);
			parameters.put(Kconstants_Feilds.kWebPartClassName, webPartClassName);
			parameters.put(Kconstants_Feilds.kWebPartName, webPartName);
			if (!string.IsNullOrEmpty(listName))
			{
				parameters.put(Kconstants_Feilds.kListName, listName);
			}
		}
		protected override MelsabexTransactionElement constructTransactionElement(global::System.Object key, string metricName, int blameStatus, bool isStartTrace, ITransactionElement parent, IBlameTransactionElement previous, IBlameTransactionElement start, ProbeInformation probeInformation)
		{
			// A parameter map is created only when contextual metrics are on; otherwise the
			// element gets null parameters.
			bool contextualMetrics = hasContextualMetrics();
			MapGlue parameters = null;
			if (contextualMetrics)
			{
				parameters = new HashMapGlue();
			}
			// All five repositories are passed as null, so the element holds no timer,
			// per-interval, concurrency, error or stall repository of its own.
			IRepository concurrentInvocationRepository = null;
			IRepository timerRepository = null;
			IRepository stallsRepository = null;
			IRepository errorsRepository = null;
			IRepository perIntervalRepository = null;
			// The element takes its blame status from getBlameStatus() instead of the blameStatus
			// argument, and its filter bit from getFilterEnablerBit().
			return new MelsabexTransactionElement(key, metricName, getBlameStatus(), isStartTrace, parent, previous, start, parameters, timerRepository, perIntervalRepository, concurrentInvocationRepository, errorsRepository, stallsRepository, probeInformation, subscribeToDownstreamErrors(), subscribeToDownstreamStalls(), getFilterEnablerBit());
		}
		protected override long getFilterEnablerBit()
		{
			// A fixed value of 32, passed into each element built by constructTransactionElement.
			return 32L;
		}
		private ReentrancyLevel fReentrancyLevel;
	}
}
