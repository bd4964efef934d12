/*
 * Callback pipe interface for DynamicInstrumentationResult that derives from ICallback and
 * IMessagePipeData directly, not from IBaseDINotification, so it has no getCharacterizingClass.
 */
using com.melsabex.isengard.messageprimitives.callback;
using com.melsabex.isengard.messageprimitives.pipe;
using com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation;

namespace com.melsabex.introscope.spec.server.beans.dynamicinstrumentationtrace
{
	public interface IDynamicInstrumentationNotification : ICallback, IMessagePipeData
	{
		void executeOnResult(DynamicInstrumentationResult result);
	}
}
