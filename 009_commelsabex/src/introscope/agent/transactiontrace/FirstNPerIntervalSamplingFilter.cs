using com.melsabex.introscope.spec.server.transactiontrace;
using com.melsabex.util.heartbeat;
using com.melsabex.util.feedback;
using com.melsabex.util.text;
using com.melsabex.dotnetglue;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.properties;
using com.melsabex.util.properties.hot;
using com.melsabex.wilyassert;
using com.melsabex.util;
using System.Globalization;

namespace com.melsabex.introscope.agent.transactiontrace
{
	/// <name>FirstNPerIntervalSamplingFilter</name>
	/// <purpose> A Sampling filter that makes it possible for a certain number of Critical Component Instances, on every TT root, 
	/// to be published even though they do not satisfy the Digitizing thresholds.
	/// </purpose>
	/// <description>
	/// The SamplingHelper encapsulates the sampling duration and number of samples configuration properties.<br>
	/// Every <i>n</i> milliseconds, an internal countdown is reset to the specified count.  Each time a CCI is
	/// checked for sampling(It is checked only when it does not pass the Digitizing thresholds. Hence, there is no performance impact.
	/// This check is comparable to the current usage of SamplingFilter.). 
	/// </description>
	/// 
	/// <usage>
	/// This filter should be the only sampling filter used.  It will generally come into play if you do not define any other filters.
	/// </usage> 
	public class FirstNPerIntervalSamplingFilter : ASamplingFilter
	{
		private ITransactionEnvironment fTransactionEnv;
		/// <summary>
		/// Per-thread flag that carries the shouldCollect result over to passesFilter for the same
		/// transaction.
		/// </summary>
		private static ThreadLocalGlue sFilterPassIndicator;

		/// <param name="hb"> heartbeat </param>
		/// <param name="indexedProperties"> indexed properties </param>
		/// <param name="transactionEnv"> </param>
		public FirstNPerIntervalSamplingFilter(IntervalHeartbeat hb, IndexedProperties indexedProperties, ITransactionEnvironment transactionEnv, IModuleFeedbackChannel feedback, IStringLocalizer localizer) 
		{
			fTransactionEnv = transactionEnv;
			// Sampling state is static and shared by every instance; this call only does work
			// until one initialization gets past the agent lookup.
			SamplingHelper.initIfNeccessary();
		}

		/// <seealso> #SamplingHelper.updateSamplingDuration(long) </seealso>
		public virtual void updateSamplingInteval(long samplingInterval)
		{
			SamplingHelper.updateSamplingDuration(samplingInterval);
		}

		/// <seealso> #SamplingHelper.updateSamplesPerInterval(int) </seealso>
		public virtual void updateSamplesPerInterval(int samplesPerInterval)
		{
			SamplingHelper.updateSamplesPerInterval(samplesPerInterval);
		}

		/// <seealso> #SamplingHelper.isSamplingSetInAgentProperties() </seealso>
		public virtual bool isSamplingSetInAgentProperties()
		{
			return SamplingHelper.isSamplingSetInAgentProperties();
		}

		public override int ITransactionTraceFilter_getFilterType()
		{
			return -1;
		}

		public override string ITransactionTraceFilter_getLocalizedDescription(IStringLocalizer localizer)
		{
			return null;
		}

		public override string ITransactionTraceFilter_getLocalizedStatusMessage(IStringLocalizer localizer)
		{
			return null;
		}
		
		public override string ITransactionTraceFilter_getLocalizedStatusMessage(IStringLocalizer localizer, CultureInfo locale)
		{
			return null;
		}

		public override bool ITransactionTraceFilter_passesFilter(TransactionComponentData root)
		{
			// Reads and clears the flag in one step, so a pass set by shouldCollect is granted to
			// one root at most; a later root on the same thread sees false until shouldCollect
			// passes again.
			var passed = ((BooleanGlue) sFilterPassIndicator.getValue()).booleanValue();
			sFilterPassIndicator.setValue(BooleanGlue.kFalse);
			return passed;
		}
		
		public override void ITransactionTraceFilter_write(DataOutputGlue out_Renamed)
		{
        }
		
		public override bool isHeadFilter()
		{
			// Reported as a head filter, so shouldCollect decides at the start of a transaction,
			// before passesFilter is asked.
			return true;
		}

		public override bool shouldCollect(MapGlue parameters)
		{
			// The countdown is only consumed inside a URL tracing context, because && skips
			// samplingCountdownNotExpired when the first test is false.
			var result = fTransactionEnv.isURLTracingContext() && SamplingHelper.samplingCountdownNotExpired();
			if(result) {
				setPassedFilter();
			}
			return result;
		}

		private void setPassedFilter() 
		{
			sFilterPassIndicator.setValue(BooleanGlue.kTrue);
		}

		public override SetGlue getFilterTypes()
		{
			return CollectionsGlue.EMPTY_SET;
		}
		
		public override void readExternal(ObjectInputGlue in_Renamed)
		{
		}

		public override void writeExternal(ObjectOutputGlue out_Renamed)
		{
		}
		
		static FirstNPerIntervalSamplingFilter()
		{
			// Each thread starts with kFalse, so passesFilter on a thread where shouldCollect
			// never passed returns false.
			sFilterPassIndicator = new AnonymousClassThreadLocal();
		}

		internal class AnonymousClassThreadLocal : ThreadLocalGlue
		{
			protected override object initialValue()
			{
				return BooleanGlue.kFalse;
			}
		}
	}
}
