/*
 * A transaction element that also exposes its transaction element provider.
 */
namespace com.melsabex.introscope.agent.trace.cas
{
	public interface IPlaceholderElement : ITransactionElement
	{
		ITransactionElementProvider getProvider();
	}
}
