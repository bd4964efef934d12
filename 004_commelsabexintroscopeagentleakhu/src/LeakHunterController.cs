using com.melsabex.util;

namespace com.melsabex.introscope.agent.leakhunter {
    /// <summary>
    /// Useful central location for shared information and abilities of the LeakHunter domain. It is intended that this class
    /// be used only internally by the LeakHunter domain.
    /// </summary>
    public sealed class LeakHunterController {
        private static LeakHunterController sController;

        /// <summary>
        /// The settings available to this leak hunter.
        /// </summary>
        private LeakHunterSettings fSettings;

        private LeakHunterLogFile fLogFile;

        private PotentialLeakTracker fTracker;

        private PotentialLeakIDFactory fIDFactory;

        private IAgent fAgent;

        /// <summary>
        /// Returns a singleton instance so that all domain-limited classes in the leak hunter system will be sure
        /// see one consistent collection of settings, trackers, etc.
        /// </summary>
        public static LeakHunterController getController(IAgent agent) {
            // The lock makes the first caller's agent the one the singleton is built for; later
            // agents are ignored.
            lock (typeof(LeakHunterController)) {
                if (sController == null) {
                    sController = new LeakHunterController(agent);
                }
                return sController;
            }
        }

        public static LeakHunterController debug_getController(IAgent agent) {
            // This builds a separate controller, but its constructor still points every tracked
            // reference at it.
            return new LeakHunterController(agent);
        }

        public static void debug_setController(LeakHunterController controller) {
            // The tracked-reference controller is updated too, so both statics stay the same
            // object.
            sController = controller;
            ATrackedLeakReference.setController(sController);
        }

        /// <summary>
        /// Creates the new instance. There should ever only be one of these objects created for a given 
        /// agent, attached to a static var in the singleton class that acts as its home.
        /// </summary>
        /// <param name="agent"> The agent with which to create the <see cref="LeakHunterController"/>. </param>
        private LeakHunterController(IAgent agent) {
            // Tracked references are pointed at this controller before its fields are set, so any
            // use during construction would find nulls.
            ATrackedLeakReference.setController(this);
            fSettings = new LeakHunterSettings(agent.IAgent_getIndexedProperties(), agent.IAgent_getModuleFeedback(), agent.IAgent_getStringLocalizer(), agent.IAgent_getConfigurationResource());
            bool isAutonaming = agent.IAgent_isLogFileAutoNamingEnabled();
            fLogFile = new LeakHunterLogFile(fSettings, isAutonaming);
            if (isAutonaming) {
                // With log auto-naming on, the log file follows agent name changes.
                agent.IAgent_addNameChangeListener(fLogFile);
            }
            fTracker = new PotentialLeakTracker(agent, fSettings, fLogFile);
            fIDFactory = new PotentialLeakIDFactory();
            fAgent = agent;
        }

        internal IAgent getAgent() {
            return fAgent;
        }

        /// <summary>
        /// Returns whether LeakHunter is enabled by the settings that have been loaded at agent startup.
        /// </summary>
        internal bool isEnabled() {
            return fSettings.isEnabled();
        }

        internal bool shouldTrackNewReferences() {
            // New references are tracked only once enabled and the tracker reports itself active.
            return isEnabled() && getPotentialLeakTracker().isActive();
        }

        internal LeakHunterSettings getLeakHunterSettings() {
            return fSettings;
        }

        internal LeakHunterLogFile getLeakHunterLogFile() {
            return fLogFile;
        }

        internal PotentialLeakTracker getPotentialLeakTracker() {
            return fTracker;
        }

        internal PotentialLeakIDFactory getPotentialLeakIDFactory() {
            return fIDFactory;
        }

        public int debug_getTrackedLeakCount() {
            return getPotentialLeakTracker().debug_getTrackedLeakCount();
        }
    }
}
