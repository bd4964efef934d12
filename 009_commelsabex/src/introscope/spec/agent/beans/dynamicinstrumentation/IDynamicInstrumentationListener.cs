/*
 * Receives a DynamicInstrumentationResult through a single deliverResult call.
 */
namespace com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation
{
	public interface IDynamicInstrumentationListener
	{
		void deliverResult(DynamicInstrumentationResult result);
	}
}
