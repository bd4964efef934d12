using com.melsabex.util.feedback.backend;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.wilyassert;

namespace com.melsabex.util.feedback
{
    /// <summary> Provides a platform-independent facade to a console to provide feedback
    /// to the user about system startup, activity, and shutdown.  Supports multiple
    /// channels, each of which has a name.  There is one channel whose name is
    /// the same as the owning application.  All messages are automatically prefixed
    /// by [appname:channelname] to indicate the source of the message.  e.g.
    /// Tomcat:Default.
    /// 
    /// </summary>
    /// <seealso cref="IModuleFeedbackChannel">
    /// </seealso>
    /// <seealso cref="SeverityLevel">
    /// </seealso>
    public abstract class AApplicationFeedbackChannel : ADefaultModuleFeedbackChannel, IApplicationFeedbackChannel
    {
        public const string kDefaultToSystemError = "DefaultSystemError";
        public const string kDefaultToSystemOut = "DefaultSystemOut";

        /// <summary> Same channel as the receiver, except it uses a module name.
        /// 
        /// </summary>
        /// <param name="defaultOutputTarget">One of kDefaultToSystemOut or kDefaultToSystemError to indicate where logs
        /// from this channel should go.
        /// </param>
        /// <param name="moduleName">Every message logged through the return value will be prefixed "moduleName:".
        /// </param>
        protected internal AApplicationFeedbackChannel(string applicationName, string moduleName, string defaultOutputTarget)
            : base(applicationName, moduleName)
        {
            // Global defaults are set once per process under a static lock. Only the first channel
            // constructed decides the default output target, and later targets are ignored.
            lock (sInitLock)
            {
                if (!sInitializedDefaults)
                {
                    sInitializedDefaults = true;
                    // Runs inside the lock so two channels constructed at the same time cannot
                    // both apply defaults.
                    NativeFeedbackBackend.getNativeFeedbackBackend().setGlobalDefaults(defaultOutputTarget);
                }
            }
        }

        private static readonly object sInitLock = new object();
        private static bool sInitializedDefaults = false;

        /// <summary> Sets log4j configuration.
        /// 
        /// </summary>
        /// <param name="properties">A java.util.Properties that specify log4j configuration.
        /// See log4j documentation for what those properties are.
        /// </param>
        public void setConfiguration(PropertiesGlue properties)
        {
            Assertion.melsabexAssert(false);
            NativeFeedbackBackend.getNativeFeedbackBackend().setGlobalConfiguration(properties);
        }

        /// <summary> Returns whether the given set of properties contains
        /// log4j logging configuration
        /// 
        /// </summary>
        /// <param name="properties">
        /// </param>
        /// <returns>  true if it appears that log4j configuration exists,
        /// false otherwise
        /// </returns>
        public bool containsLoggingConfiguration(PropertiesGlue properties)
        {
            return NativeFeedbackBackend.getNativeFeedbackBackend().containsLoggingConfiguration(properties);
        }

        /// <summary>Ensures that verbose messages are
        /// printed after this is called.  This is done by setting the minimum
        /// severity according log4j.
        /// Sets the root level without changing any module-specific levels.
        /// </summary>
        public void setRootVerbose()
        {
            // Holds the channel lock so the check and the level change happen as one step for this
            // channel.
            lock (getFeedbackChannelLock())
            {
                IFeedbackBackend backend = NativeFeedbackBackend.getNativeFeedbackBackend();
                // Nothing changes and nothing is logged if the root already allows VERBOSE.
                // Repeated calls are therefore quiet.
                if (!backend.isRootEnabledFor(SeverityLevel.VERBOSE))
                {
                    backend.setRootLevel(SeverityLevel.VERBOSE);
                    // The root level alone does not lift this channel's own logger if it has a
                    // stricter level, so that logger is set to VERBOSE as well.
                    setLevel(SeverityLevel.VERBOSE);
                    // Logged after both levels are raised so that this VERBOSE message is not
                    // filtered out.
                    verbose("Forced logging to be verbose");
                }
            }
        }
    }
}
