/*
 * Gives a queue base class counters and size checks that report dropped commands, growth and
 * shrinkage through a feedback channel's info messages. A feature is switched on by passing one of
 * the three key strings to IExecutionQueue_setQueueDebuggingFeature, which routes to a locked
 * setter that stores the message and interval and logs the new setting. Subclasses then call
 * logGrowth, logShrink and logDroppedCommand as the queue changes, and each reports only when the
 * count or size is a multiple of its interval. The shrink path also resets the growth state when
 * the queue drains.
 */
using com.melsabex.wilyassert;
using com.melsabex.util.feedback;

using com.melsabex.dotnetglue.java.lang;
namespace com.melsabex.util.concurrent {
	
	/// <summary>
	/// Keys accepted by IExecutionQueue_setQueueDebuggingFeature. They are compared with Equals, so
	/// a caller must pass the same text, and any other string is ignored.
	/// </summary>
	public struct IExecutionQueue_Fields {
		public static readonly string kQueueLogGrowth = "com.melsabex.util.concurrent.IExecutionQueue.log.growth";
		public static readonly string kQueueLogShrink = "com.melsabex.util.concurrent.IExecutionQueue.log.shrink";

		public static readonly string kQueueLogDrops = "com.melsabex.util.concurrent.IExecutionQueue.log.drops";
	}
	
	/// <summary>
	/// A queue base that can log dropped commands, growth and shrinkage of the queue.
	/// </summary>
	public class DebuggableQueue {
		
		/// <summary>
		/// Used when a setter receives 0, so passing 0 selects a report every 250 drops, growth
		/// steps or shrink steps.
		/// </summary>
		private const int kDefaultLogDropInterval = 250;
		private const int kDefaultLogGrowthInterval = 250;
		private const int kDefaultLogShrinkInterval = 250;
		
		private IModuleFeedbackChannel fFeedback;
		protected internal string fQueueName;

		/* Variables for logging dropped context */
		private int fDropCount;
		private bool fLogDropsEnabled;
		private int fLogDropsInterval;
		private string fLogDropsMessage;
		
		/* Variables for logging growth of the queue */
		private bool fLogGrowthEnabled;
		/// <summary>
		/// Holds the size most recently reported, so a size that repeats, such as a queue bobbing
		/// at 500, is reported once. The value -1 means nothing has been reported yet.
		/// </summary>
		private int fLogGrowthLastReportedSize;
		private int fLogGrowthInterval;
		private string fLogGrowthMessage;
		
		/* Variables for logging shrink of the queue */
		private bool fLogShrinkEnabled;
		private int fLogShrinkInterval;
		private string fLogShrinkMessage;
		private int fLogShrinkLastReportedSize;
		
		
		/// <summary>
		/// Create a new DebuggableQueue
		/// </summary>
		protected internal DebuggableQueue (string queueName, IModuleFeedbackChannel feedback) {
			fFeedback = feedback;
			fQueueName = queueName;
			
			// All three features start off. The zero growth and shrink intervals are never used as
			// divisors, because logGrowth and logShrink test the enabled flag first and a setter
			// always leaves a nonzero interval.
			fLogDropsEnabled = false;
			fLogDropsInterval = kDefaultLogDropInterval;
			
			fDropCount = 0;
			
			fLogGrowthEnabled = false;
			fLogGrowthLastReportedSize = -1;
			fLogGrowthInterval = 0;
			
			fLogShrinkEnabled = false;
			fLogShrinkInterval = 0;
			fLogShrinkLastReportedSize = -1;
			
		}

		/// <summary>
		/// Set the name of the queue to the new given name.
		/// </summary>
		public virtual void setName (string name) {
			lock (this) {
				fQueueName = name;
			}
		}

		/// <summary>
		/// IExecutionQueue_setQueueDebuggingFeature
		/// Enables the given debugging feature; unsupported features are ignored.
		/// </summary>
		public virtual void IExecutionQueue_setQueueDebuggingFeature(string whichFeature, string logMessage, object parameter) {
			// A null whichFeature throws here because Equals is called on it.
			if (whichFeature.Equals (IExecutionQueue_Fields.kQueueLogDrops)) {
				setLogDrops(logMessage, parameter);
			}else if (whichFeature.Equals (IExecutionQueue_Fields.kQueueLogGrowth)) {
				setLogGrowth(logMessage, parameter);
			}else if (whichFeature.Equals (IExecutionQueue_Fields.kQueueLogShrink)) {
				setLogShrink(logMessage, parameter);
			}
		}
		
		private void setLogGrowth(string message, object parameter) {
			lock (this) {
				// The parameter must be an IntegerGlue, or the cast throws before any state
				// changes. A value of 0 picks the default interval.
				int input = ((IntegerGlue) parameter).intValue ();
				fLogGrowthEnabled = true;
				if (message == null) {
					fLogGrowthMessage = "growth interval: ";
				}else {
					fLogGrowthMessage = message;
				}
				if (input == 0) {
					fLogGrowthInterval = kDefaultLogGrowthInterval;
				}else {
					fLogGrowthInterval = input;
				}
				
				fFeedback.info (fQueueName + " configured \"" + fLogGrowthMessage + "\" to " + fLogGrowthInterval);
			}
		}
		
		private void setLogShrink(string message, object parameter)  {
			lock (this) {
				int input = ((IntegerGlue) parameter).intValue ();
				fLogShrinkEnabled = true;
				if (message == null)  {
					fLogShrinkMessage = "shrink interval: ";
				}else  {
					fLogShrinkMessage = message;
				}
				if (input == 0)  {
					fLogShrinkInterval = kDefaultLogShrinkInterval;
				}else  {
					fLogShrinkInterval = input;
				}
				
				fFeedback.info (fQueueName + " configured \"" + fLogShrinkMessage + "\" to " + fLogShrinkInterval);
			}
		}
		
		private void setLogDrops(string message, object parameter) {
			lock (this) {
				int input = ((IntegerGlue) parameter).intValue ();
				fLogDropsEnabled = true;
				if (message == null)  {
					fLogDropsMessage = "drop total: ";
				}else  {
					fLogDropsMessage = message;
				}
				if (input == 0)  {
					fLogDropsInterval = kDefaultLogDropInterval;
				}else  {
					fLogDropsInterval = input;
				}
				fFeedback.info (fQueueName + " configured \"" + fLogDropsMessage + "\" to " + fLogDropsInterval);
			}
		}
		
		protected internal virtual void logGrowth(int queueSize) {
			if (fLogGrowthEnabled)  {
				// Example with interval 250: sizes 249, 250, 250, 251 give one report, at the
				// first 250, and size 500 later gives another.
				if (queueSize % fLogGrowthInterval == 0 && queueSize != fLogGrowthLastReportedSize)  {
					fLogGrowthLastReportedSize = queueSize;
					fFeedback.info (fQueueName + " " + fLogGrowthMessage + " " + queueSize);
				}
			}
		}
		
		protected internal virtual void logShrink(int queueSize)  {
			if (fLogShrinkEnabled)  {
				int size = queueSize;
				if (size % fLogShrinkInterval == 0 && size != fLogShrinkLastReportedSize)  {
					fLogShrinkLastReportedSize = size;
					fFeedback.info (fQueueName + " " + fLogShrinkMessage + " " + size);
				}
				// Clearing the growth marker when the queue empties lets the same sizes be
				// reported again on the next fill. Without it, a queue that grew to 250, drained
				// and regrew to 250 would stay silent.
				if (size == 0)  {
					//reset growth prior to shrink
					fLogGrowthLastReportedSize = 0;
				}
			}
		}
		
		protected internal void logDroppedCommand(RunnableGlue command)  {
			
			// The count grows even while drop logging is off, so enabling it later reports the
			// running total. With interval 250, the 250th, 500th and later drops are logged.
			fDropCount++;
			
			if (fLogDropsEnabled && fDropCount % fLogDropsInterval == 0)  {
				fFeedback.info (fQueueName + " " + fLogDropsMessage + " " + fDropCount);
			}
		}
	}
}
