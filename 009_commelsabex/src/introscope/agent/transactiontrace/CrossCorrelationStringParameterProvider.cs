/*
 * Looks up a string-valued cross-correlation parameter by its key.
 */
namespace com.melsabex.introscope.agent.transactiontrace
{
    public interface CrossCorrelationStringParameterProvider
	{
         string getParam(System.String key);
	}
}
