/*
 * Boundary helper that ignores every front-end and back-end signal. It reports no current front
 * end or back end, and never reports being in a back end.
 */
namespace com.melsabex.introscope.agent.blame
{
	public class NullBoundaryBlameStackHelper : com.melsabex.introscope.agent.trace.cas.IBoundaryBlameStackHelper
	{
        public virtual void setBoundaryBlameStack(BoundaryBlameStack boundaryBlameStack)
        {
        }

        public virtual void signalNewFrontend(string fHeadNode)
        {
        }

        public virtual void signalFrontendPopped(string fHeadNode)
        {
        }

        public virtual void signalNewBackend(string fEndNode)
        {
        }

        public virtual void signalBackendPopped(string fEndNode)
        {
        }

        /// <summary>
        /// Null here means no front end is known; getBackend answers the same way for the back end.
        /// </summary>
        public virtual string getFrontend()
        {
            return null;
        }

        public virtual string getBackend()
        {
            return null;
        }
        
        public virtual bool isInBackend()
        {
            return false;
        }
	}
}
