/*
 * Declares an operation type that describes itself with a single string.
 */
namespace com.melsabex.introscope.agent.bizdef {
 	public interface IBizOperationType
	{
		string getType();

	}
}
