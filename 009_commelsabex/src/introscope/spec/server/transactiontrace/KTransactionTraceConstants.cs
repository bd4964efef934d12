namespace com.melsabex.introscope.spec.server.transactiontrace
{
	/// <summary>Constants of transaction tracing.</summary>
	public class KTransactionTraceConstants
	{
		/// <summary>
		/// The filter types the agent itself understands: threshold (1), parameter value (2),
		/// AND (3), error (4), OR (5), transaction types (7), equal resource (8) and CEM
		/// business transaction (9). Extensions register their own types besides.
		/// </summary>
		public static readonly int[] kAgentTransactionTraceFilterTypes = new int[] {ThresholdTransactionTraceFilter.getFilterType(), ParameterValueTransactionTraceFilter.getFilterType(), AndTransactionTraceFilter.getFilterType(), ErrorTransactionTraceFilter.getFilterType(), OrTransactionTraceFilter.getFilterType(), 7, 8, CEMBusinessTransactionTraceFilter.getFilterType()};

		private KTransactionTraceConstants()
		{
		}
	}
}
