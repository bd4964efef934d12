/*
 * Extends the base notification with an executeOnResult overload for DynamicDirectivesResult, so
 * implementers supply both overloads.
 */
using com.melsabex.isengard.messageprimitives.callback;
using com.melsabex.isengard.messageprimitives.pipe;
using com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation;

namespace com.melsabex.introscope.spec.server.beans.dynamicinstrumentationtrace
{
	public interface IDynamicDirectivesNotification : IBaseDINotification
	{
		void executeOnResult(DynamicDirectivesResult result);
	}
}
