/*
 * Declares a business operation that reports nothing but its operation type.
 */
namespace com.melsabex.introscope.agent.bizdef {
 	public interface IBizOperation
	{

		IBizOperationType getType();

	}
}
