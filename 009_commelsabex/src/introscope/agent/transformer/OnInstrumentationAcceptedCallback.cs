/*
 * Notified with the acceptor when instrumentation is accepted.
 */
namespace com.melsabex.introscope.agent.transformer
{
	public interface OnInstrumentationAcceptedCallback
	{
		void onInstrumentationAccepted(IInstrumentationAcceptor accepter);
	}
}
