/*
 * Callback invoked with a single success flag when a redefinition completes.
 */
namespace com.melsabex.introscope.agent.transformer.dynamic
{
	public interface IRedefinitionCallback
	{
		void executeOnComplete(bool success);
	}
}
