/*
 * Supplies a duration, as a long, for temporary instrumentation.
 */
namespace com.melsabex.introscope.spec.server.beans.dynamicinstrumentationtrace
{
	public interface ITemporaryInstrumentationCriteria
	{
		long getDuration();
	}
}
