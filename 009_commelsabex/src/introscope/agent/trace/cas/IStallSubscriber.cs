/*
 * Says whether downstream stalls are wanted, and gives the local repository that holds stalls.
 */
namespace com.melsabex.introscope.agent.trace.cas
{
    public interface IStallSubscriber
    {
         bool subscribeToDownstreamStalls();
        
         IRepository getLocalStallRepository();
    }
}
