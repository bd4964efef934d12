using com.melsabex.util.heartbeat;
using com.melsabex.util.feedback;
using com.melsabex.util.heartbeat;
using com.melsabex.dotnetglue.java.lang;

namespace com.melsabex.util.heartbeat {
	
	/// <summary>
	/// A heartbeat behavior that waits for a given amount of time, and then optionally executes some action.
	/// As of release 8, you no longer need to cancel this behavior once you have executed the one shot,
	/// ie no longer need to call close() on the handle.
	/// </summary>
	public class WaitAndExecuteBehavior : ITimestampedRunnable {

		public delegate bool Executable ();

		private Executable fAction;

		private IRegisteredBehavior fBehaviorHandle;

		public WaitAndExecuteBehavior (IntervalHeartbeat register, long wait, string name, Executable action = null) {
			// The behavior is registered as soon as it is constructed, so it runs for the first
			// time at the current time plus the wait, in milliseconds.
			IRegisteredBehavior handle = register.addBehavior (this , name, true, wait, SystemGlue.currentTimeMillis () + wait);
			fBehaviorHandle = handle;
			fAction = action;
		}

		/// <summary>
		/// Runs the action, if any. Returns true when the behavior should end.
		/// </summary>
		protected internal virtual bool execute() {
			// With no action the behavior ends on its first run. An action that returns false
			// keeps it registered, so it runs again.
			return fAction == null || fAction ();
		}

		public virtual void ITimestampedRunnable_execute(long nowInMillis) {
			if (execute()) {
				// Closing the handle here ends the behavior once the action reports it is done, so
				// callers do not need to close it themselves.
				fBehaviorHandle.close ();
			}
		}

		/// <summary>
		/// Ends the behavior whether or not the action has run.
		/// </summary>
		public virtual void kill() {
			fBehaviorHandle.close ();
		}
	}
}
