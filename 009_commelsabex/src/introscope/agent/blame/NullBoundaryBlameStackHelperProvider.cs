/*
 * Hands out one shared, do-nothing boundary helper to every thread instead of a per-thread helper.
 */
using com.melsabex.introscope.agent.trace.cas;


namespace com.melsabex.introscope.agent.blame
{
	public class NullBoundaryBlameStackHelperProvider : IBoundaryBlameStackHelperProvider
	{
        private static readonly IBoundaryBlameStackHelper kHelper = new NullBoundaryBlameStackHelper();

        public virtual IBoundaryBlameStackHelper getCurrentThreadHelper()
        {
            return kHelper;
        }
	}
}
