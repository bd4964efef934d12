/*
 * Reports whether tracing runs in a URL context or an EJB context.
 */
namespace com.melsabex.introscope.agent.transactiontrace
{
    public interface ITransactionEnvironment
	{
		bool isURLTracingContext();
		
		bool isEJBTracingContext();
	}
}
