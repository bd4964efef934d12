using System;
using com.melsabex.introscope.agent;
using com.melsabex.util.heartbeat;
using com.melsabex.introscope.agent.connection;
namespace com.melsabex.introscope.spec.server.appmap.impl
{
	/// <summary> Create a command which procures the aging granularity from the agent.
	/// Because we are protected by the command queue, we are assured that the
	/// connection is established and the call will succeed, provided that the
	/// agent is up a running.
	/// </summary>
	public class AppMapAgingFetchBehavior:WaitAndExecuteBehavior
	{
		/// <summary>
		/// No executable is passed to the base class, because the work is done by the overridden
		/// execute.
		/// </summary>
		public AppMapAgingFetchBehavior(AppMapOracle oracle, IntervalHeartbeat register, long wait, System.String name):base(register, wait, name, (WaitAndExecuteBehavior.Executable) null)
		{
			fOracle = oracle;
		}

		// exec the wait and execute behavior to in this case sleep the time.  We run this only on an active interval, and disable
		// it when the work has been packaged up into the command queue.  When this is re-enabled via the reset method, the next
		// cycle will re-try the operation and on failure or success will either die or re-enable the heartbeat.
		// NB - it is critical, in the scenario where the toggled interval heartbeat is disabled, that the boolean fSent
		// be set to false when that interval is toggled back on, and for threading efficiency, that access/update to the
		// sent member var be atomic.  Because we use R/W of the member data to synchronize the extremely small duration execution
		// window occurring with the re-set to Toggled and the queing of the command, wherein which the HeartBeat can be executed
		// to pick up the command, and then turn off the heartbeat prior to the reset method, we must be certain to operate
		// on a refreshed instance of the memory footprint of the object before operating.  Race Conditions can become
		// abundantly apparent on weak memory architectures (such as Itanium) in the case of unsynchronized access.  On
		// intermediate architectures such as Win-x86 the instances of problems are less abundant, and on stronger architectures
		// such as s390, they are so infrequent as to make this sort of bug very difficult to detect.  Putting a synchronized
		// block around the boolean makes sense, particularlly, because of the small time windows in which we are dealing the
		// the command being finished and the reset call being prepared.
		protected override bool execute()
		{
			IAgent agent = fOracle.getAgent();
			// used for test harness when booting does not occur on first pass
			IsengardServerConnectionManager scm = agent.IAgent_getIsengardServerConnection();
			// The command is queued only while the server connection exists and is connected, and
			// no earlier command is still outstanding. A null connection manager just skips this
			// cycle.
			if (scm != null && scm.getConnectedServer() != null && scm.getConnectedServer().isConnected() && !fSent)
			{
				// the command carries the oracle and this behavior, so that the
				// result can be handed back when the agent answers
				AgingFetchCommand command = new AgingFetchCommand(fOracle, this);
				lock (lock_Renamed)
				{
					// fSent records whether the queue accepted the command. If it refused, fSent
					// stays false and the next cycle tries again.
					fSent = scm.addToCommandQueue(command);
				}
				// processing will wait until the OK message is recieved, at which point
				// the command execute callback gets executed, which resets this objects
				// state.
				return false;
			}
			return false;
		}

        // callback of the command, resets the internal fSent member so execute can succeed should need arise
		public virtual void  reset()
		{
			lock (lock_Renamed)
			{
				// Clearing fSent under the same lock used when queuing lets a retry happen only
				// after the outstanding command has finished.
				fSent = false;
			}
		}
		
		// these are kept on a per agent basis to ensure that the next time an agent attaches to the EM that the
		// default edge aging granularity is retrieved by the oracle
		private volatile bool fSent = false;
		private object lock_Renamed = new System.Object();
		private AppMapOracle fOracle;
	}
}
