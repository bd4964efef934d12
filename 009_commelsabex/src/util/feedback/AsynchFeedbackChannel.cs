using System;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.heartbeat;
using com.melsabex.util.resource;

namespace com.melsabex.util.feedback
{
	/// <summary>
	/// An application feedback channel whose messages, once it is added to a heartbeat, are
	/// queued by the caller and written by the heartbeat, so that logging never blocks the
	/// application's threads on the log files. Until then, and after it is removed, messages
	/// are written at once. Immediate messages are always written at once.
	/// </summary>
	public class AsynchFeedbackChannel : ABufferedApplicationFeedbackChannel, IAsynchFeedbackChannel
	{
		/// <summary>How often the heartbeat writes the queued messages.</summary>
		public const long kWritePeriodInMillis = 500L;

		private sealed class QueuedLogMessage
		{
			internal SeverityLevel fSeverity;
			internal Module fModule;
			internal string fMessage;
			internal Exception fThrowable;

			internal QueuedLogMessage(SeverityLevel severity, Module module, string message, Exception throwable)
			{
				fSeverity = severity;
				fModule = module;
				fMessage = message;
				fThrowable = throwable;
			}
		}

		private sealed class WriteQueuedMessagesBehavior : ITimestampedRunnable
		{
			private AsynchFeedbackChannel fChannel;

			internal WriteQueuedMessagesBehavior(AsynchFeedbackChannel channel)
			{
				fChannel = channel;
			}

			public void ITimestampedRunnable_execute(long nowInMillis)
			{
				fChannel.writeQueuedMessages();
			}
		}

		private readonly object fQueueLock = new object();
		private ListGlue fQueue = new ArrayListGlue();
		private IntervalHeartbeat fHeartbeat;
		private IRegisteredBehavior fBehavior;

		public AsynchFeedbackChannel(string applicationName, string defaultOutputTarget)
			: base(applicationName, null, defaultOutputTarget)
		{
		}

		public virtual void addAsyncLoggingToHeartbeat(IntervalHeartbeat commonHeartbeat)
		{
			lock (fQueueLock)
			{
				if (fBehavior != null)
				{
					return;
				}
				fHeartbeat = commonHeartbeat;
				fBehavior = commonHeartbeat.addBehavior(new WriteQueuedMessagesBehavior(this), "Asynchronous Logging", true, kWritePeriodInMillis, false);
			}
		}

		/// <summary>Stops the queuing: what is queued is written now, later messages at once.</summary>
		public virtual void removeAsyncLoggingFromHeartbeat()
		{
			IntervalHeartbeat heartbeat;
			IRegisteredBehavior behavior;
			lock (fQueueLock)
			{
				heartbeat = fHeartbeat;
				behavior = fBehavior;
				fBehavior = null;
				fHeartbeat = null;
			}
			// Removed outside the queue lock: the heartbeat may be writing the queue right now.
			if (behavior != null)
			{
				heartbeat.removeBehavior(behavior);
			}
			writeQueuedMessages();
		}

		public virtual void setConfiguration(ConfigurationWatcher configurationWatcher, IResource profileResource)
		{
			setConfiguration(configurationWatcher, profileResource, new MelsabexLog4NetConfigureAndWatchHelper(profileResource));
		}

		public virtual void setConfiguration(ConfigurationWatcher watcher, IResource configurationResource, IConfigurationListener listener)
		{
			watcher.addConfigurationListener(listener);
		}

		protected override void doLog(SeverityLevel severity, Module module, string message, Exception t, bool forceImmediate)
		{
			if (!forceImmediate)
			{
				lock (fQueueLock)
				{
					if (fBehavior != null)
					{
						fQueue.add(new QueuedLogMessage(severity, module, message, t));
						return;
					}
				}
			}
			base.doLog(severity, module, message, t, forceImmediate);
		}

		/// <summary>Writes the queued messages, oldest first.</summary>
		private void writeQueuedMessages()
		{
			object[] messages;
			lock (fQueueLock)
			{
				if (fQueue.isEmpty())
				{
					return;
				}
				messages = fQueue.toArray();
				fQueue.clear();
			}
			lock (getFeedbackChannelLock())
			{
				for (int i = 0; i < messages.Length; i++)
				{
					QueuedLogMessage m = (QueuedLogMessage) messages[i];
					base.doLog(m.fSeverity, m.fModule, m.fMessage, m.fThrowable, true);
				}
			}
		}
	}
}
