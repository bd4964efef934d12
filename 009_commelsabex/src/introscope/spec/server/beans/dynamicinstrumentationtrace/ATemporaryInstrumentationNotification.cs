/*
 * Base for temporary-instrumentation listeners. Subclasses supply executeOnResult for each result,
 * and closing does nothing unless a subclass overrides it.
 */
namespace com.melsabex.introscope.spec.server.beans.dynamicinstrumentationtrace
{
	using DynamicInstrumentationResult = com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation.DynamicInstrumentationResult;

	public abstract class ATemporaryInstrumentationNotification : ITemporaryInstrumentationNotification
	{

		public abstract void executeOnResult(DynamicInstrumentationResult result);

		public virtual void closing()
		{
		}

	}
}
