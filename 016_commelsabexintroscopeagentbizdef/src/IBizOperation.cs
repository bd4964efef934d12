/*
 * Any operation that can report its IBizOperationType.
 */
namespace com.melsabex.introscope.agent.bizdef
{
	public interface IBizOperation
	{
		IBizOperationType getType();
	}
}
