using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.text;

namespace com.melsabex.introscope.spec.server.transactiontrace
{
	/// <summary>
	/// Gives a filter that is not fail-fast the fail-fast form: a head filter is decided from the
	/// head parameters at once, any other filter is left to the tail check. Equal to another
	/// wrapper of an equal filter, so a filter can be found again by wrapping it anew.
	/// </summary>
	public class AFailFastTransactionTraceFilter : ATransactionTraceFilter, IFailFastTransactionTraceFilter, ITailParameterTransactionTraceFilter
	{
		private const long serialVersionUID = 7009154366731408512L;

		private ITransactionTraceFilter fFilter;

		/// <summary>Serialization constructor.</summary>
		public AFailFastTransactionTraceFilter()
		{
		}

		public AFailFastTransactionTraceFilter(ITransactionTraceFilter filter)
		{
			fFilter = filter;
		}

		public virtual ITransactionTraceFilter getFilter()
		{
			return fFilter;
		}

		/// <summary>For a head filter, its decision; otherwise null (undecided until the tail check).</summary>
		public virtual BooleanGlue shouldCollectHead(MapGlue parameters)
		{
			if (!fFilter.isHeadFilter())
			{
				return null;
			}
			return fFilter.shouldCollect(parameters) ? BooleanGlue.kTrue : BooleanGlue.kFalse;
		}

		/// <summary>A filter still undecided when the transaction ends does not collect it.</summary>
		public virtual bool shouldCollectFinal()
		{
			return false;
		}

		/// <summary>Whether the tail check needs the whole trace, the wrapped filter not deciding from parameters.</summary>
		public virtual bool hasCustomLegacyTailFilter()
		{
			return !(fFilter is ITailParameterTransactionTraceFilter);
		}

		public virtual bool ITailParameterTransactionTraceFilter_passesFilter(MapGlue parameters)
		{
			ITailParameterTransactionTraceFilter tailFilter = fFilter as ITailParameterTransactionTraceFilter;
			return tailFilter != null && tailFilter.ITailParameterTransactionTraceFilter_passesFilter(parameters);
		}

		public override bool ITransactionTraceFilter_passesFilter(TransactionComponentData root)
		{
			return fFilter.ITransactionTraceFilter_passesFilter(root);
		}

		public override int ITransactionTraceFilter_getFilterType()
		{
			return fFilter.ITransactionTraceFilter_getFilterType();
		}

		public override SetGlue getFilterTypes()
		{
			return fFilter.getFilterTypes();
		}

		public override bool shouldCollect(MapGlue parameters)
		{
			return fFilter.shouldCollect(parameters);
		}

		public override bool isHeadFilter()
		{
			return fFilter.isHeadFilter();
		}

		public override string ITransactionTraceFilter_getLocalizedDescription(IStringLocalizer localizer)
		{
			return fFilter.ITransactionTraceFilter_getLocalizedDescription(localizer);
		}

		public override string ITransactionTraceFilter_getLocalizedStatusMessage(IStringLocalizer localizer)
		{
			return fFilter.ITransactionTraceFilter_getLocalizedStatusMessage(localizer);
		}

		public override string ITransactionTraceFilter_getLocalizedStatusMessage(IStringLocalizer localizer, System.Globalization.CultureInfo locale)
		{
			return fFilter.ITransactionTraceFilter_getLocalizedStatusMessage(localizer, locale);
		}

		public override void ITransactionTraceFilter_write(DataOutputGlue out_Renamed)
		{
			fFilter.ITransactionTraceFilter_write(out_Renamed);
		}

		public override void writeExternal(ObjectOutputGlue out_Renamed)
		{
			out_Renamed.writeObject(fFilter);
		}

		public override void readExternal(ObjectInputGlue in_Renamed)
		{
			fFilter = (ITransactionTraceFilter) in_Renamed.readObject();
		}

		public override bool Equals(object obj)
		{
			AFailFastTransactionTraceFilter other = obj as AFailFastTransactionTraceFilter;
			return other != null && fFilter.Equals(other.fFilter);
		}

		public override int GetHashCode()
		{
			return fFilter.GetHashCode();
		}

		public override string ToString()
		{
			return fFilter.ToString();
		}
	}
}
