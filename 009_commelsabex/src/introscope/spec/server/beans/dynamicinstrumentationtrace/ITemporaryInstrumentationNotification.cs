/*
 * Callback pipe interface taking a DynamicInstrumentationResult; like the plain dynamic
 * instrumentation notification, it does not derive from IBaseDINotification.
 */
using com.melsabex.isengard.messageprimitives.callback;
using com.melsabex.isengard.messageprimitives.pipe;
using com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation;

namespace com.melsabex.introscope.spec.server.beans.dynamicinstrumentationtrace
{
	public interface ITemporaryInstrumentationNotification : ICallback, IMessagePipeData
	{
		void executeOnResult(DynamicInstrumentationResult result);
	}
}
