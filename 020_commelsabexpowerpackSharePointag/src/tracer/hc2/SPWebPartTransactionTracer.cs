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
	/// <summary>
	/// Tags transaction trace elements with site collection, site, page, web part class, web part
	/// name and list values taken from the invocation data.
	/// </summary>
	public class SPWebPartTransactionTracer : BlamePointTracer, IInvocationDataParameterCallback
	{
		public SPWebPartTransactionTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, global::System.Object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject)
		{
			fReentrancyLevel = calculateReentrancyLevel(ReentrancyLevel.kNone);
		}
		public override void ITracer_startTrace(int tracerIndex, InvocationData data)
		{
			data.put(Kconstants_Feilds.kTracerInvalidFlag, Kconstants_Feilds.kFALSE);
			string text = string.Intern(base.formatParameterizedName(data));
			if (string.IsNullOrEmpty(text) || text.Contains(Kconstants_Feilds.kDoublePipe) || text.Contains(Kconstants_Feilds.kFOpenBrace) || text.Contains(Kconstants_Feilds.kColon) || text.Contains(Kconstants_Feilds.kPipeColon))
			{
				data.put(Kconstants_Feilds.kTracerInvalidFlag, Kconstants_Feilds.kTRUE);
				return;
			}
			// The callback is registered only for valid names, so addParameters runs only for
			// traced components.
			data.setParameterCallback(this);
			data.setComponentNameAt(text, tracerIndex);
			base.doStartBlamePointTrace(tracerIndex, data);
		}
		public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
		{
			// A missing flag would fail the unboxing cast; startTrace always sets it before this
			// point.
			bool flag = (bool)data.get_Renamed(Kconstants_Feilds.kTracerInvalidFlag);
			if (flag)
			{
				if (SPLogger.Logger.isDebugEnabled())
				{
					SPLogger.Logger.debug(SPLogger.Module, "SPWebPartTransactionTracer: InvalidFlag is Set. Exiting ITracer_finishTrace");
				}
				return;
			}
			base.ITracer_finishTrace(tracerIndex, data);
		}
		public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
		{
			return fReentrancyLevel;
		}
		public override bool ITracerFactory_isShutoff()
		{
			return false;
		}
		public void IInvocationDataParameterCallback_addParameters(InvocationData data, MapGlue parameters)
		{
			string text = (string)data.get_Renamed(Kconstants_Feilds.kSiteCollectionNameKey);
			string text2 = (string)data.get_Renamed(Kconstants_Feilds.kSiteNameKey);
			string text3 = (string)data.get_Renamed(Kconstants_Feilds.kPageNameKey);
			string text4 = (string)data.get_Renamed(Kconstants_Feilds.kWebPartClassNameKey);
			string text5 = (string)data.get_Renamed(Kconstants_Feilds.kWebPartNameKey);
			string text6 = (string)data.get_Renamed(Kconstants_Feilds.kListNameKey);
			// Empty or null values become empty strings so every one of these five parameters is
			// always present.
			if (string.IsNullOrEmpty(text))
			{
				text = string.Empty;
			}
			if (string.IsNullOrEmpty(text2))
			{
				text2 = string.Empty;
			}
			if (string.IsNullOrEmpty(text3))
			{
				text3 = string.Empty;
			}
			if (string.IsNullOrEmpty(text4))
			{
				text4 = string.Empty;
			}
			if (string.IsNullOrEmpty(text5))
			{
				text5 = string.Empty;
			}
			parameters.put(Kconstants_Feilds.kSiteCollectionName, text);
			parameters.put(Kconstants_Feilds.kSiteName, text2);
			parameters.put(Kconstants_Feilds.kPageName, text3);
			parameters.put(Kconstants_Feilds.kWebPartClassName, text4);
			parameters.put(Kconstants_Feilds.kWebPartName, text5);
			// The list name is added only when present, unlike the other parameters.
			if (!string.IsNullOrEmpty(text6))
			{
				parameters.put(Kconstants_Feilds.kListName, text6);
			}
		}
		protected override MelsabexTransactionElement constructTransactionElement(global::System.Object key, string metricName, int blameStatus, bool isStartTrace, ITransactionElement parent, IBlameTransactionElement previous, IBlameTransactionElement start, ProbeInformation probeInformation)
		{
			bool flag = hasContextualMetrics();
			MapGlue parameters = null;
			if (flag)
			{
				// The parameter map exists only when contextual metrics are enabled; otherwise
				// null is passed.
				parameters = new HashMapGlue();
			}
			IRepository contextRepository = null;
			IRepository correlationRepository = null;
			IRepository adaptiveTransactionStatusRepository = null;
			IRepository adaptiveTransactionTtolRepository = null;
			IRepository user = null;
			return new MelsabexTransactionElement(key, metricName, getBlameStatus(), isStartTrace, parent, previous, start, parameters, correlationRepository, user, contextRepository, adaptiveTransactionTtolRepository, adaptiveTransactionStatusRepository, probeInformation, subscribeToDownstreamErrors(), subscribeToDownstreamStalls(), getFilterEnablerBit());
		}
		protected override long getFilterEnablerBit()
		{
			// Fixed filter bit that identifies elements created by this tracer.
			return 32L;
		}
		private ReentrancyLevel fReentrancyLevel;
	}
}
