using System;
using System.IO;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.feedback;
using com.melsabex.util.heartbeat;
using com.melsabex.util.properties;

namespace com.melsabex.util.resource
{
	/// <summary>
	/// Watches a properties resource (such as the agent profile) on a heartbeat and tells its
	/// listeners the new properties each time the file changes. A listener added is told the
	/// current properties at once.
	/// </summary>
	public class ConfigurationWatcher : ITimestampedRunnable
	{
		/// <summary>How often the file is looked at.</summary>
		public const long kCheckPeriodInMillis = 5000L;

		private IResource fResource;
		private IModuleFeedbackChannel fFeedback;
		private ListGlue fListeners = new ArrayListGlue();
		private DateTime fLastModified;
		private long fLastLength;

		public ConfigurationWatcher(IntervalHeartbeat heartbeat, IResource resource, IModuleFeedbackChannel feedback)
		{
			fResource = resource;
			fFeedback = feedback;
			recordFileState();
			heartbeat.addBehavior(this, "Configuration Watcher " + resource.IResource_getLocation(), true, kCheckPeriodInMillis, false);
		}

		/// <summary>Adds the listener and tells it the current properties.</summary>
		public virtual void addConfigurationListener(IConfigurationListener listener)
		{
			lock (fListeners)
			{
				fListeners.add(listener);
			}
			IndexedProperties properties = loadProperties();
			if (properties != null)
			{
				notifyListener(listener, properties);
			}
		}

		/// <summary>Reloads the properties and tells every listener when the file has changed.</summary>
		public virtual void ITimestampedRunnable_execute(long nowInMillis)
		{
			if (!recordFileState())
			{
				return;
			}
			IndexedProperties properties = loadProperties();
			if (properties == null)
			{
				return;
			}
			object[] listeners;
			lock (fListeners)
			{
				listeners = fListeners.toArray();
			}
			for (int i = 0; i < listeners.Length; i++)
			{
				notifyListener((IConfigurationListener) listeners[i], properties);
			}
		}

		/// <returns>true when the file's time stamp or length differs from the last recorded ones</returns>
		private bool recordFileState()
		{
			if (!fResource.IResource_isFileResource())
			{
				return false;
			}
			FileInfo file = new FileInfo(fResource.IResource_getLocation());
			DateTime modified = file.Exists ? file.LastWriteTimeUtc : DateTime.MinValue;
			long length = file.Exists ? file.Length : -1;
			bool changed = modified != fLastModified || length != fLastLength;
			fLastModified = modified;
			fLastLength = length;
			return changed;
		}

		private IndexedProperties loadProperties()
		{
			try
			{
				IndexedProperties properties = new IndexedProperties();
				using (Stream contents = fResource.IResource_getContents())
				{
					properties.load(contents);
				}
				return properties;
			}
			catch (Exception e)
			{
				if (fFeedback != null)
				{
					fFeedback.warn("Unable to read the configuration " + fResource.IResource_getLocation() + ": " + e.Message);
				}
				return null;
			}
		}

		private void notifyListener(IConfigurationListener listener, IndexedProperties properties)
		{
			try
			{
				listener.onChange(properties);
			}
			catch (Exception e)
			{
				if (fFeedback != null)
				{
					fFeedback.warn("A configuration listener failed: " + e.Message, e);
				}
			}
		}
	}
}
