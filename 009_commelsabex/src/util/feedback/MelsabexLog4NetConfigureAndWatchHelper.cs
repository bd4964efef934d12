using System;

namespace com.melsabex.util.feedback
{
	/// <summary>
	/// recieve configuration change callback from agent CFG, then call <code>this</code>'s <code>onChange</code>
	/// method to reset the log4net logging config
	/// </summary>
	public class MelsabexLog4NetConfigureAndWatchHelper : com.melsabex.util.IConfigurationListener
	{

		private com.melsabex.util.resource.IResource resource;

        //this key is read from IntroscopeAgent.profile
        public readonly String kAgentExternalLogConfigPathKey = "introscope.agent.log.config.path";

        public MelsabexLog4NetConfigureAndWatchHelper(com.melsabex.util.resource.IResource configResource)
		{
            resource = configResource;
		}

        private String getLogFilePath(com.melsabex.util.properties.IndexedProperties newProps)
        {
           
            //get the log file
            String resultFilePath = null;
            // Null when the key is absent; the path is then not resolved.
            String logfilePath = newProps.getProperty(kAgentExternalLogConfigPathKey);
            if (logfilePath != null)
            {
                // Turns the configured name into a location through the configured resource
                // reader.
                resultFilePath = resource.IResource_getResourceReader().IResourceReader_getResourceLocation(logfilePath);
            }
            return resultFilePath;
        }
        
        public virtual void onChange(com.melsabex.util.properties.IndexedProperties newProps)
		{

            //read agent profile, configure log path if any
            String logfilePath = getLogFilePath(newProps);

            // When no path is set, the concatenation logs an empty path.
            com.melsabex.dotnetglue.CompatLog.Log("(i) configuring from log path " + logfilePath);

            // The resolved location replaces the raw value. This must happen before
            // configureFromProperties so the backend reads the resolved path.
            if (logfilePath != null) newProps.put(kAgentExternalLogConfigPathKey, logfilePath); else newProps.remove(kAgentExternalLogConfigPathKey);
            // The appenders' files are resolved the same way, as the agent's log line shows
            // them (ACommonAgent.doGetLogFilePath), not against the working folder.
            com.melsabex.dotnetglue.java.util.IteratorGlue appenderFiles = LogFileUtilities.getAppendersBasedOnFile(newProps).iterator();
            while (appenderFiles.hasNext())
            {
                String key = (String) appenderFiles.next();
                newProps.put(key, resource.IResource_getResourceReader().IResourceReader_getResourceLocation(newProps.getProperty(key)));
            }
            com.melsabex.util.feedback.backend.NativeFeedbackBackend.getNativeFeedbackBackend().configureFromProperties(newProps);
            // Raised only after the backend has been reconfigured.
            FeedbackLevelFlag.LogConfigurationChanged();
        }


	}
}
