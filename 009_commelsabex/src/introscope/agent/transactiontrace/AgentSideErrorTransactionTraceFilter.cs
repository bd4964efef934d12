using com.melsabex.dotnetglue.java.lang;

namespace com.melsabex.introscope.agent.transactiontrace
{
	/// <summary>
	/// The agent's side of the error transaction trace filter: the thread's flag that an error
	/// was reported in its current traced work (BooleanGlue.kTrue once set).
	/// </summary>
	public sealed class AgentSideErrorTransactionTraceFilter
	{
		/// <summary>
		/// Per thread; starts as BooleanGlue.kFalse.
		/// </summary>
		public static readonly ThreadLocalGlue AnyErrorFlag = new AnyErrorFlagThreadLocal();

		private AgentSideErrorTransactionTraceFilter()
		{
		}

		private class AnyErrorFlagThreadLocal : ThreadLocalGlue
		{
			protected override object initialValue()
			{
				return BooleanGlue.kFalse;
			}
		}
	}
}
