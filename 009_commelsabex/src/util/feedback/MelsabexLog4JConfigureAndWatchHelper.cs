using System;
using com.melsabex.util.feedback.backend;
using com.melsabex.util.properties;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.resource;
using com.melsabex.dotnetglue.java.io;

namespace com.melsabex.util.feedback
{
	/// <summary> 
	/// A helper class to read a log4j configuration file. what this class does is scan the configuration file and look for suspect appender names,
	/// and then suffix the relative paths it will find there to make them absolute paths.
	/// It is used as a property listener when reading the configuration file.
	/// </summary>
	public class MelsabexLog4JConfigureAndWatchHelper : IConfigurationListener
	{
		private IResource resource;
		
		public MelsabexLog4JConfigureAndWatchHelper(IResource configResource)
		{
			this.resource = configResource;
		}

        /// <summary>
        /// Relative file paths for file-based appenders are rewritten in newProps before the
        /// backend reads them, so they resolve against the configuration resource and not the
        /// working directory.
        /// </summary>
        public virtual void onChange(IndexedProperties newProps)
        {
            ListGlue appenderVector = LogFileUtilities.getAppendersBasedOnFile(newProps);
            IteratorGlue it = appenderVector.iterator();
            while (it.hasNext())
            {
                // The appender entry's key is used as the property name that holds the file path.
                String appender = (String)it.next();
                String fileName = newProps.getTrimmedProperty(appender);

                FileGlue file = new FileGlue(fileName);
                bool isAbsolutePath = file.isAbsolute();

                if (!isAbsolutePath)
                {
                    // Absolute paths are left as written; only relative ones are replaced with the
                    // resolved location.
                    IResource relativeResource = FileBasedResource.getRelativeResource(fileName, resource);
                    newProps.put(appender, relativeResource.IResource_getLocation());
                }
            }

            //No need to be lazy, update that file NOW!!!
            NativeFeedbackBackend.getNativeFeedbackBackend().configureFromProperties(newProps);
            FeedbackLevelFlag.LogConfigurationChanged();
        }
    }
}
