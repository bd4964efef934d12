/*
 * Says whether downstream errors are wanted, and gives the local repository that holds errors.
 */
namespace com.melsabex.introscope.agent.trace.cas
{
    public interface IErrorSubscriber
    {
         bool subscribeToDownstreamErrors();
        
         IRepository getLocalErrorRepository();
    }
}
