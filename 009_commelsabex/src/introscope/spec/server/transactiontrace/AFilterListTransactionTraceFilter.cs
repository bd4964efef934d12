using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.text;

namespace com.melsabex.introscope.spec.server.transactiontrace
{
	/// <summary>
	/// Base of the filters that combine other filters (AND, OR). The head filters among them are
	/// decided from the transaction's first parameters, the others from the finished trace.
	/// </summary>
	public abstract class AFilterListTransactionTraceFilter : ATransactionTraceFilter, IFailFastTransactionTraceFilter, ITailParameterTransactionTraceFilter
	{
		private const long serialVersionUID = -8203187426511284339L;

		private ITransactionTraceFilter[] fFilters;

		/// <summary>Serialization constructor.</summary>
		protected internal AFilterListTransactionTraceFilter()
		{
			fFilters = new ITransactionTraceFilter[0];
		}

		protected internal AFilterListTransactionTraceFilter(ITransactionTraceFilter[] filters)
		{
			fFilters = filters;
		}

		/// <summary>How the results of the contained filters combine: true for AND, false for OR.</summary>
		protected internal abstract bool requiresAll();

		/// <summary>The word that joins the contained filters' descriptions.</summary>
		protected internal abstract string getJoiningWord();

		public override ITransactionTraceFilter[] getContainedTransactionFilters()
		{
			return fFilters;
		}

		/// <summary>Combines one result per contained filter; an AND of nothing passes, an OR of nothing does not.</summary>
		private bool combine(System.Predicate<ITransactionTraceFilter> passes, bool headFilters, bool tailFilters)
		{
			bool all = requiresAll();
			for (int i = 0; i < fFilters.Length; i++)
			{
				bool isHead = fFilters[i].isHeadFilter();
				if ((isHead && !headFilters) || (!isHead && !tailFilters))
				{
					continue;
				}
				if (passes(fFilters[i]) != all)
				{
					return !all;
				}
			}
			return all;
		}

		public override bool ITransactionTraceFilter_passesFilter(TransactionComponentData root)
		{
			return combine(delegate(ITransactionTraceFilter filter) { return filter.ITransactionTraceFilter_passesFilter(root); }, true, true);
		}

		public override bool shouldCollect(MapGlue parameters)
		{
			return combine(delegate(ITransactionTraceFilter filter) { return filter.shouldCollect(parameters); }, true, true);
		}

		/// <summary>A list is a head filter when every filter in it is one.</summary>
		public override bool isHeadFilter()
		{
			for (int i = 0; i < fFilters.Length; i++)
			{
				if (!fFilters[i].isHeadFilter())
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// The decision from the head parameters, made by the head filters only: for AND, whether
		/// they all pass (the tail filters are then checked at the end); for OR, whether one
		/// passes (otherwise the tail filters decide at the end).
		/// </summary>
		public virtual BooleanGlue shouldCollectHead(MapGlue parameters)
		{
			return combine(delegate(ITransactionTraceFilter filter) { return filter.shouldCollect(parameters); }, true, false) ? BooleanGlue.kTrue : BooleanGlue.kFalse;
		}

		/// <summary>The head decision is always made at once, so nothing is left for the end.</summary>
		public virtual bool shouldCollectFinal()
		{
			return false;
		}

		/// <summary>The tail check of the finished trace, made by the filters that are not head filters.</summary>
		public virtual bool passesTailFilter(TransactionComponentData root)
		{
			return combine(delegate(ITransactionTraceFilter filter) { return filter.ITransactionTraceFilter_passesFilter(root); }, false, true);
		}

		/// <summary>The tail check made from the parameters gathered during the transaction.</summary>
		public virtual bool ITailParameterTransactionTraceFilter_passesFilter(MapGlue parameters)
		{
			return combine(delegate(ITransactionTraceFilter filter) { return ((ITailParameterTransactionTraceFilter) filter).ITailParameterTransactionTraceFilter_passesFilter(parameters); }, false, true);
		}

		/// <summary>Whether a tail filter here needs the whole trace, not only the gathered parameters.</summary>
		public virtual bool hasCustomLegacyTailFilter()
		{
			for (int i = 0; i < fFilters.Length; i++)
			{
				if (!fFilters[i].isHeadFilter() && !(fFilters[i] is ITailParameterTransactionTraceFilter))
				{
					return true;
				}
			}
			return false;
		}

		public override string ITransactionTraceFilter_getLocalizedDescription(IStringLocalizer localizer)
		{
			System.Text.StringBuilder description = new System.Text.StringBuilder("(");
			for (int i = 0; i < fFilters.Length; i++)
			{
				if (i > 0)
				{
					description.Append(' ').Append(getJoiningWord()).Append(' ');
				}
				description.Append(fFilters[i].ITransactionTraceFilter_getLocalizedDescription(localizer));
			}
			return description.Append(')').ToString();
		}

		public override string ITransactionTraceFilter_getLocalizedStatusMessage(IStringLocalizer localizer)
		{
			return ITransactionTraceFilter_getLocalizedDescription(localizer);
		}

		/// <summary>Writes the count, then the type and data of each contained filter.</summary>
		public override void ITransactionTraceFilter_write(DataOutputGlue out_Renamed)
		{
			out_Renamed.writeInt(fFilters.Length);
			for (int i = 0; i < fFilters.Length; i++)
			{
				out_Renamed.writeInt(fFilters[i].ITransactionTraceFilter_getFilterType());
				fFilters[i].ITransactionTraceFilter_write(out_Renamed);
			}
		}

		public override void writeExternal(ObjectOutputGlue out_Renamed)
		{
			out_Renamed.writeInt(fFilters.Length);
			for (int i = 0; i < fFilters.Length; i++)
			{
				out_Renamed.writeObject(fFilters[i]);
			}
		}

		public override void readExternal(ObjectInputGlue in_Renamed)
		{
			fFilters = new ITransactionTraceFilter[in_Renamed.readInt()];
			for (int i = 0; i < fFilters.Length; i++)
			{
				fFilters[i] = (ITransactionTraceFilter) in_Renamed.readObject();
			}
		}

		public override bool Equals(object obj)
		{
			if (obj == null || obj.GetType() != GetType())
			{
				return false;
			}
			ITransactionTraceFilter[] other = ((AFilterListTransactionTraceFilter) obj).fFilters;
			if (other.Length != fFilters.Length)
			{
				return false;
			}
			for (int i = 0; i < fFilters.Length; i++)
			{
				if (!fFilters[i].Equals(other[i]))
				{
					return false;
				}
			}
			return true;
		}

		public override int GetHashCode()
		{
			int hash = ITransactionTraceFilter_getFilterType();
			for (int i = 0; i < fFilters.Length; i++)
			{
				hash = hash * 31 + fFilters[i].GetHashCode();
			}
			return hash;
		}

		public override string ToString()
		{
			return ITransactionTraceFilter_getLocalizedDescription(null);
		}
	}
}
