/*
 * Adds to the buffered channel a choice of buffering at construction and a way to drive logging
 * configuration from a file. Each setConfiguration call builds a ConfigurationWatcher over a
 * FileBasedResource, driven by the given heartbeat and given this channel. It then registers a
 * MelsabexLog4NetConfigureAndWatchHelper as the watcher's listener and keeps that helper in
 * listener.
 */
using System;
using com.melsabex.util.heartbeat;
using com.melsabex.util.resource;

namespace com.melsabex.util.feedback
{
    public class ApplicationFeedback : ABufferedApplicationFeedbackChannel
    {
        /// <summary>
        /// Holds the listener from the latest setConfiguration call; each call replaces it.
        /// </summary>
        internal IConfigurationListener listener;

        public ApplicationFeedback(String applicationName, String moduleName) 
            : base(applicationName, moduleName)
        {
        }

        public ApplicationFeedback(String applicationName) 
            : base(applicationName, null)
        {
        }

        public ApplicationFeedback(String applicationName, bool enableBuffering)
            : this(applicationName, null, enableBuffering)
        {
        }

        public ApplicationFeedback(String applicationName, String moduleName, bool enableBuffering)
            : base(applicationName, moduleName)
        {
            // Runs after the base constructor has applied the system-property default, so this
            // value wins. Turning buffering off here flushes whatever is held.
            setShouldBuffer(enableBuffering);
        }
        public void setConfiguration(String configurationFile, IntervalHeartbeat heartbeat)
        {

            ConfigurationWatcher watcher = new ConfigurationWatcher(heartbeat, new FileBasedResource(configurationFile), this);
            // The two-argument form gives the helper null, where the referencing form gives it the
            // resource.
            listener = new MelsabexLog4NetConfigureAndWatchHelper(null);

            watcher.addConfigurationListener(listener);
    }

        /// <summary>
        /// Sets whether this Agent instance will reference the location of the Log4J config file, instead of loading a copy of it. 
        /// Used when a developer logging profile has been specified
        /// </summary>
        /// <param name="configurationFile"></param>
        /// <param name="heartbeat"></param>
        /// <param name="referenceResourceLocation"></param>
        public void setConfiguration(String configurationFile, IntervalHeartbeat heartbeat, bool referenceResourceLocation)
        {
            if (!referenceResourceLocation)
            {
                setConfiguration(configurationFile, heartbeat);
            }
            else
            {
                // One resource object is shared by the watcher and the helper.
                IResource resource = new FileBasedResource(configurationFile);
                
                {

                    ConfigurationWatcher watcher = new ConfigurationWatcher(heartbeat, resource, this);
                    listener = new MelsabexLog4NetConfigureAndWatchHelper(resource);

                    watcher.addConfigurationListener(listener);
                }
            }
        }
    }
}
