/*
 * Adds a MethodCallsResult overload of executeOnResult on top of the base notification's members.
 */
using com.melsabex.isengard.messageprimitives.callback;
using com.melsabex.isengard.messageprimitives.pipe;
using com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation;

namespace com.melsabex.introscope.spec.server.beans.dynamicinstrumentationtrace
{
	public interface IMethodCallsNotification : IBaseDINotification
	{
		void executeOnResult(MethodCallsResult result);
	}
}
