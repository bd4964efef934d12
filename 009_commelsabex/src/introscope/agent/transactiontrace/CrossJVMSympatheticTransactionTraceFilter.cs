/*
 * Decides whether a transaction trace is collected by checking one flag: whether the agent's
 * cross-process data cache is marked for sympathetic cross-JVM tracing. Both collection entry
 * points ignore their arguments and read that flag fresh on each call. The head check passes on a
 * three-way answer, while the final check turns "unknown" into "no". The filter writes and reads
 * no serialized state, so a copy brings nothing with it.
 */
using System;
using System.Globalization;
using com.melsabex.util.feedback;
using com.melsabex.util.text;
using com.melsabex.introscope.spec.server.transactiontrace;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.blame;
using ExternalizableGlue = com.melsabex.dotnetglue.java.io.ExternalizableGlue;
using SerializableGlue = com.melsabex.dotnetglue.java.io.SerializableGlue;
namespace com.melsabex.introscope.agent.transactiontrace
{
	
	/// <summary>The filter examines whether the marked trace should be collected or not, on the agent</summary>
	public class CrossJVMSympatheticTransactionTraceFilter:ATransactionTraceFilter, IFailFastTransactionTraceFilter, ExternalizableGlue, SerializableGlue
	{
		private IModuleFeedbackChannel fFeedback;
		private ITransactionEnvironment fTransactionEnv;
		
		public CrossJVMSympatheticTransactionTraceFilter(IModuleFeedbackChannel feedback, ITransactionEnvironment transactionEnv)
		{
			fFeedback = feedback;
			fTransactionEnv = transactionEnv;
		}
		
		public override int ITransactionTraceFilter_getFilterType()
		{
			return -1;
		}
		
		/// <summary>
		/// Returns null when the agent is not available or has no cross-process cache. Otherwise it
		/// returns the cache's own marking, so callers must handle three outcomes.
		/// </summary>
		private BooleanGlue isMarked()
		{
			BooleanGlue isMarkedForSympatheticCrossJVMTracing = null;
			try
			{
				SharedCrossProcessData crossProcessDataCache = AgentShim.getAgent().IAgent_getComponentTracer().getCrossProcessDataCache();
				if (crossProcessDataCache != null)
				{
					isMarkedForSympatheticCrossJVMTracing = crossProcessDataCache.isMarkedForSympatheticCrossJVMTracing();
				}
			}
			catch (AgentNotAvailableException ex)
			{
				//no action, will return null
			}
			
			if (fFeedback.isTraceEnabled())
			{
				// A null marking is logged as "isMarked " with nothing after it, because
				// concatenating a null string adds no text.
				fFeedback.trace("CrossJVMSympatheticTransactionTraceFilter: isMarked " + ((isMarkedForSympatheticCrossJVMTracing == null)?null:isMarkedForSympatheticCrossJVMTracing.ToString()));
			}
			return isMarkedForSympatheticCrossJVMTracing;
		}
		
		/// <summary>
		/// The trace root is not inspected. The answer comes from the cross-process cache as it
		/// stands when the filter runs.
		/// </summary>
		public override bool ITransactionTraceFilter_passesFilter(TransactionComponentData root)
		{
			return shouldCollectFinal();
		}
		
		public override bool shouldCollect(MapGlue parameters)
		{
			return shouldCollectFinal();
		}
		
		public override System.String ITransactionTraceFilter_getLocalizedDescription(IStringLocalizer localizer)
		{
			return null;
		}
		
		public override void  ITransactionTraceFilter_write(DataOutputGlue out_Renamed)
		{
		    //no op
		}
		
		public override System.String ITransactionTraceFilter_getLocalizedStatusMessage(IStringLocalizer localizer)
		{
			return null;
		}
		
		public override System.String ITransactionTraceFilter_getLocalizedStatusMessage(IStringLocalizer localizer, CultureInfo locale)
		{
			return null;
		}
		
		public override bool isHeadFilter()
		{
			//try to dip thru as much as possible
			return true;
		}
		
		/// <summary>
		/// Both externalization methods do nothing, so serializing this filter stores no fields.
		/// </summary>
		public override void  readExternal(ObjectInputGlue in_Renamed)
		{
			//no op
		}
		
		public override void  writeExternal(ObjectOutputGlue out_Renamed)
		{
			//no op
		}
		
		/// <summary>
		/// Passes the tri-state on as is. A null result tells the caller the marking is unknown
		/// rather than false.
		/// </summary>
		public virtual BooleanGlue shouldCollectHead(MapGlue parameters)
		{
			//try to dip thru as much as possible
			return isMarked();
		}
		
		/// <summary>
		/// Collects only when the marking is present and true. Both null and false mean the trace
		/// is not collected.
		/// </summary>
		public virtual bool shouldCollectFinal()
		{
			BooleanGlue markCheck = isMarked();
			return (markCheck != null && markCheck.booleanValue());
		}
	}
}
