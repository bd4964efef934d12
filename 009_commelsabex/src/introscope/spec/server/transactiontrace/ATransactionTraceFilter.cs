using System.Globalization;

using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.text;

namespace com.melsabex.introscope.spec.server.transactiontrace
{
	/// <summary>
	/// Base of the transaction trace filters. A head filter decides from the parameters known
	/// when a transaction starts (shouldCollect); every filter decides from the finished trace
	/// (ITransactionTraceFilter_passesFilter).
	/// </summary>
	public abstract class ATransactionTraceFilter : ITransactionTraceFilter
	{
		private static readonly ITransactionTraceFilter[] kNoContainedFilters = new ITransactionTraceFilter[0];

		public abstract bool ITransactionTraceFilter_passesFilter(TransactionComponentData root);

		public abstract int ITransactionTraceFilter_getFilterType();

		public abstract bool shouldCollect(MapGlue parameters);

		public abstract bool isHeadFilter();

		public abstract string ITransactionTraceFilter_getLocalizedDescription(IStringLocalizer localizer);

		public abstract string ITransactionTraceFilter_getLocalizedStatusMessage(IStringLocalizer localizer);

		public virtual string ITransactionTraceFilter_getLocalizedStatusMessage(IStringLocalizer localizer, CultureInfo locale)
		{
			return ITransactionTraceFilter_getLocalizedStatusMessage(localizer);
		}

		public abstract void ITransactionTraceFilter_write(DataOutputGlue out_Renamed);

		public abstract void writeExternal(ObjectOutputGlue out_Renamed);

		public abstract void readExternal(ObjectInputGlue in_Renamed);

		/// <summary>The filters this one is composed of; none for a simple filter.</summary>
		public virtual ITransactionTraceFilter[] getContainedTransactionFilters()
		{
			return kNoContainedFilters;
		}

		/// <summary>The types (IntegerGlue) of this filter and of every filter it contains.</summary>
		public virtual SetGlue getFilterTypes()
		{
			SetGlue types = new HashSetGlue();
			types.add(new IntegerGlue(ITransactionTraceFilter_getFilterType()));
			ITransactionTraceFilter[] contained = getContainedTransactionFilters();
			for (int i = 0; i < contained.Length; i++)
			{
				types.addAll(contained[i].getFilterTypes());
			}
			return types;
		}
	}
}
