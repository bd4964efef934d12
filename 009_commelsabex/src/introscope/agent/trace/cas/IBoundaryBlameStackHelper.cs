/*
 * Declares how frontend and backend boundary names are tracked against an attached
 * BoundaryBlameStack: nodes are signalled when they are entered and when they are popped, and the
 * current frontend, backend and backend state can then be queried.
 */
namespace com.melsabex.introscope.agent.trace.cas
{
    public interface IBoundaryBlameStackHelper
    {
       void setBoundaryBlameStack( com.melsabex.introscope.agent.blame.BoundaryBlameStack boundaryBlameStack);
        
       void signalNewFrontend( string fHeadNode);
        
       void signalNewBackend( string fEndNode);
        
		
       void signalFrontendPopped( string fHeadNode);
        
       void signalBackendPopped( string fEndNode);
        

       string getFrontend();
        
       string getBackend();
        
       bool isInBackend();
    }
}
