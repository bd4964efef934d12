/*
 * Base callback for dynamic instrumentation results: executeOnResult takes the general result
 * type, and getCharacterizingClass returns a Type.
 */
using System;
using com.melsabex.isengard.messageprimitives.callback;
using com.melsabex.isengard.messageprimitives.pipe;
using com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation;

namespace com.melsabex.introscope.spec.server.beans.dynamicinstrumentationtrace
{
	public interface IBaseDINotification : ICallback, IMessagePipeData
	{
		void executeOnResult(DynamicInstrumentationResult result);
		Type getCharacterizingClass();
	}
}
