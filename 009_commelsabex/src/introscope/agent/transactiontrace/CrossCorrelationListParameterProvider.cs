/*
 * Looks up a list-valued cross-correlation parameter by its key.
 */
using ListGlue = com.melsabex.dotnetglue.java.util.ListGlue;

namespace com.melsabex.introscope.agent.transactiontrace
{
    public interface CrossCorrelationListParameterProvider
	{
		ListGlue getParam(string key);
	}
}
