using com.melsabex.dotnetglue.java.lang;

namespace com.melsabex.introscope.agent
{
    /// <summary>
    /// Wrapped so that we can make sure the thread is dead before the agent shuts
    /// down.
    /// </summary>
    public class AgentFactoryThread : ThreadGlue
    {
        /// <summary>
        /// Checked only when run starts; disabling after the thread is already running does not
        /// stop it.
        /// </summary>
        private bool isDisabled = false;

        /// <summary>
        /// Adds nothing at construction; the thread runs toRun unless disabled first.
        /// </summary>
        public AgentFactoryThread(ThreadGroupGlue tg, RunnableGlue toRun, System.String name)
            : base(tg, toRun, name)
        {
        }

        /// <summary>
        /// Call before the thread starts to make run return without executing the runnable.
        /// </summary>
        public void disableThread()
        {
            isDisabled = true;
        }
        
        public override void run()
        {
            // A disabled thread still starts but finishes at once, so a join on it still returns.
            if (!isDisabled)
            {
                base.run();
            }
        }
    }
}
