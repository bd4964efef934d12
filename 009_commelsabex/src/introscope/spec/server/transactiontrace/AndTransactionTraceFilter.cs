/*
 * Combines filters by AND: with requiresAll true, the shared combine loop returns false at the
 * first contained filter that fails, so an empty list passes.
 */
namespace com.melsabex.introscope.spec.server.transactiontrace
{
	/// <summary>Passes a transaction when all of the contained filters pass it.</summary>
	public class AndTransactionTraceFilter : AFilterListTransactionTraceFilter
	{
		/// <summary>Serialization constructor.</summary>
		public AndTransactionTraceFilter()
		{
		}

		public AndTransactionTraceFilter(ITransactionTraceFilter[] filters) : base(filters)
		{
		}

		/// <summary>
		/// Type 3 is written ahead of this filter's data inside an enclosing list, and seeds its
		/// hash code.
		/// </summary>
		public static int getFilterType()
		{
			return 3;
		}

		public override int ITransactionTraceFilter_getFilterType()
		{
			return getFilterType();
		}

		protected internal override bool requiresAll()
		{
			return true;
		}

		protected internal override string getJoiningWord()
		{
			return "AND";
		}
	}
}
