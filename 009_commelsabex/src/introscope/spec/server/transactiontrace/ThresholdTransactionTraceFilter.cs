/*
 * Selects transactions by total duration, using one threshold in milliseconds. It is a tail
 * filter: shouldCollect lets every transaction through at the start, and only
 * ITransactionTraceFilter_passesFilter decides, by comparing the root component's duration once
 * the trace has ended. The threshold is the filter's only state. Both write methods and
 * readExternal move it as a single int, and equality and hashing use nothing else.
 */
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.text;

namespace com.melsabex.introscope.spec.server.transactiontrace
{
	/// <summary>
	/// Passes the transactions that last at least the threshold, in milliseconds. The duration
	/// is known only when the transaction ends, so this is a tail filter.
	/// </summary>
	public class ThresholdTransactionTraceFilter : ATransactionTraceFilter
	{
		private const long serialVersionUID = 2264539167470133961L;

		private int fThresholdInMillis;

		/// <summary>Serialization constructor.</summary>
		public ThresholdTransactionTraceFilter()
		{
		}

		public ThresholdTransactionTraceFilter(int thresholdInMillis)
		{
			fThresholdInMillis = thresholdInMillis;
		}

		public virtual int getThreshold()
		{
			return fThresholdInMillis;
		}

		public static int getFilterType()
		{
			return 1;
		}

		public override int ITransactionTraceFilter_getFilterType()
		{
			return getFilterType();
		}

		public override bool ITransactionTraceFilter_passesFilter(TransactionComponentData root)
		{
			// The comparison is inclusive. With a threshold of 500, a 500 ms transaction passes
			// and a 499 ms one does not.
			return root.getDurationInMillisecs() >= fThresholdInMillis;
		}

		/// <summary>Nothing is known of the duration at the head, so every transaction is collected.</summary>
		public override bool shouldCollect(MapGlue parameters)
		{
			return true;
		}

		public override bool isHeadFilter()
		{
			return false;
		}

		public override string ITransactionTraceFilter_getLocalizedDescription(IStringLocalizer localizer)
		{
			return "Duration >= " + fThresholdInMillis + " ms";
		}

		public override string ITransactionTraceFilter_getLocalizedStatusMessage(IStringLocalizer localizer)
		{
			return "lasting at least " + fThresholdInMillis + " ms";
		}

		public override void ITransactionTraceFilter_write(DataOutputGlue out_Renamed)
		{
			out_Renamed.writeInt(fThresholdInMillis);
		}

		public override void writeExternal(ObjectOutputGlue out_Renamed)
		{
			// This writes the same single int as ITransactionTraceFilter_write, which readExternal
			// reads back.
			out_Renamed.writeInt(fThresholdInMillis);
		}

		public override void readExternal(ObjectInputGlue in_Renamed)
		{
			fThresholdInMillis = in_Renamed.readInt();
		}

		public override bool Equals(object obj)
		{
			ThresholdTransactionTraceFilter other = obj as ThresholdTransactionTraceFilter;
			return other != null && other.fThresholdInMillis == fThresholdInMillis;
		}

		public override int GetHashCode()
		{
			// The threshold itself serves as the hash, so filters that compare equal always hash
			// alike.
			return fThresholdInMillis;
		}

		public override string ToString()
		{
			return "[thresholdFilter = " + fThresholdInMillis + " ms]";
		}
	}
}
