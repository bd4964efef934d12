/*
 * Declares one execute call that takes the async task as a plain object.
 */
namespace com.melsabex.introscope.agent.trace.@async
{
    interface IAsyncTaskCommand
	{
		void execute(object asyncTask);
	}
}
