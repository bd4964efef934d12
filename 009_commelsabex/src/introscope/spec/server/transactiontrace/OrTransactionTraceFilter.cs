/*
 * Combines filters by OR: with requiresAll false, the shared combine loop returns true at the
 * first contained filter that passes, so an empty list fails.
 */
namespace com.melsabex.introscope.spec.server.transactiontrace
{
	/// <summary>Passes a transaction when any of the contained filters pass it.</summary>
	public class OrTransactionTraceFilter : AFilterListTransactionTraceFilter
	{
		/// <summary>Serialization constructor.</summary>
		public OrTransactionTraceFilter()
		{
		}

		public OrTransactionTraceFilter(ITransactionTraceFilter[] filters) : base(filters)
		{
		}

		/// <summary>
		/// Type 5 seeds this filter's hash code, so an OR and an AND of the same filters hash
		/// differently.
		/// </summary>
		public static int getFilterType()
		{
			return 5;
		}

		public override int ITransactionTraceFilter_getFilterType()
		{
			return getFilterType();
		}

		protected internal override bool requiresAll()
		{
			return false;
		}

		protected internal override string getJoiningWord()
		{
			return "OR";
		}
	}
}
