using com.melsabex.introscope.spec.server.transactiontrace;

namespace com.melsabex.introscope.agent.transactiontrace
{
	/// <summary>
	/// A filter that samples transactions. When it passes, the trace is kept only if no other
	/// filter decides against it.
	/// </summary>
	public interface ISamplingTransactionTraceFilter : ITransactionTraceFilter
	{
	}
}
