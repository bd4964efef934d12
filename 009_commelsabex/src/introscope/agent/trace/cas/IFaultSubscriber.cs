/*
 * Says whether downstream faults are wanted, and gives the local repository that holds faults.
 */
namespace com.melsabex.introscope.agent.trace.cas
{
   public interface IFaultSubscriber
	{
		bool subscribeToDownstreamFaults();
		
		IRepository getLocalFaultRepository();
	}
}
