using java = com.melsabex.dotnetglue.java;
using System.Linq;

/// <summary>
/// Agent that monitors the performance of other programs.
/// </summary>
namespace com.melsabex.introscope.agent.trace.hc2
{
	/// <summary>
	/// Splitted from BaseMetricGathererWrapper.java Created on Jan 5, 2006
	/// 
	/// This class contains all functionality to control this metric's state within
	/// an mongroup. Controls methods indicate so.
	/// </summary>
	public abstract class BaseMetricGathererWrapper
	{
        /// <summary>
        /// Controls if this metric is to be reset after a read.
        /// </summary>
        private bool fShouldBeConsumedOnRead;

        /// <summary>
        /// Kept apart from fStatus and written only by markRead, so a later markClean or forceDirty
        /// leaves it as it was.
        /// </summary>
        private volatile bool fIsRead;

        /// <summary>
        /// Holds one of kStandBy, kDirty or kRead; every change goes through this atomic so the
        /// state moves are safe across threads.
        /// </summary>
        private java.util.AtomicInteger fStatus = new java.util.AtomicInteger();

        /// <summary>
        /// Status constant for indicating that this data has been successfully read
        /// </summary>
        public static int kRead = 2;

        /// <summary>
        /// Status constant for indicating that the metric data is dirty.
        /// </summary>
        public static int kDirty = 1;

        /// <summary>
        /// Status constant for indicating that data is OK for reading.
        /// </summary>
        public static int kStandBy = 0;

        /// <summary>
        /// start timestamp of this metric.
        /// </summary>
        private long startTimestamp = long.MaxValue;
	
        protected internal BaseMetricGathererWrapper(bool shouldBeConsumedOnRead)
        {
            this.fShouldBeConsumedOnRead = shouldBeConsumedOnRead;
        }

        /// <summary>
        /// Takes the given startTime if it is earlier than the one already held
        /// </summary>
        /// <param name="startTime">start time to combine with local value </param>
        public void combineTime(long startTime)
        {
            // Keeps the minimum; since the field starts at long.MaxValue, the first call always
            // takes the given time.
            if (startTime < this.startTimestamp)
            {
                this.startTimestamp = startTime;
            }
        }
    
        /// <summary>
        /// Takes the combination of the values that would be obtained from both start time 
        /// and end time if their merged with the other metric's equivalents
        /// </summary>
        /// <param name="endTime">end time to combine with local value </param>
        /// <param name="startTime">start time to combine with local value </param>
        public void combineTime(long endTime, long startTime)
        {
            // The end time has no field here, so this overload reduces to the single-argument
            // form.
            if (startTime < this.startTimestamp)
            {
                this.startTimestamp = startTime;
            }
            // end time is ignored
        }
		
        /// <summary>
        /// Combine current metric's start time with offered's one 
        /// </summary>
        /// <param name="offered"> the metric generating times to combine with </param>
        public void combineTime(BaseMetricGathererWrapper offered)
        {
            // The field is read straight from the other instance, bypassing any getStartTimestamp
            // override; for example 500 combined with 300 keeps 300.
            if (offered.startTimestamp < this.startTimestamp)
            {
                this.startTimestamp = offered.startTimestamp;
            }
        }

        /// <summary>
        /// @param startTimestamp the startTimestamp to set
        /// </summary>
        public virtual void setStartTimestamp(long startTimestamp)
        {
            // Plain assignment with no minimum check, so a later time can replace an earlier one.
            this.startTimestamp = startTimestamp;
        }

        /// <summary>
        /// @return the startTimestamp
        /// </summary>
        public virtual long getStartTimestamp()
        {
            // Returns long.MaxValue until a start time has been set or combined.
            return this.startTimestamp;
        }

        /// <summary>
        /// This base implementation does nothing, since it assumes all timing is done
        /// via startTimestamp
        /// 
        /// @param endTimestamp
        /// </summary>
        public virtual void setEndTimestamp(long endTimestamp)
        {
            // no-op
        }

        /// <summary>
        /// @return the endTimestamp
        /// </summary>
        public virtual long getEndTimestamp()
        {
            // Always 0 in this base class, matching setEndTimestamp ignoring its value.
            return 0;
        }

        /// <summary>
        /// Whether or not this metric needs to be erased after
        /// being read by an agent.
        /// 
        /// In this base implementation, returns value of {@link Metric#fShouldBeConsumedOnRead}.
        /// </summary>
        public virtual bool shouldBeConsumendOnRead()
        {
            return this.fShouldBeConsumedOnRead;
        }

        /// <summary>
        /// Sets the metric's status to standby for
        /// allowing further recoding of values.This method always succeeds,
        /// and overrides read or dirty metric statii.
        /// </summary>
        public void markClean()
        {
            // Unconditional set, so it also drops a read or dirty state; the flag returned by
            // isRead is not cleared here.
            this.fStatus.set_Renamed(kStandBy);
        }
    
        /// <summary>
        /// Marks an existing metric as "dirty", so that it won't be reported
        /// along with other non-dirty metrics.
        /// 
        /// This method only succeeds if the metric was in standby mode before
        /// returns true if metric was marked as dirty and returns false otherwise.
        /// </summary>
        public bool markDirty()
        {
            // Fails on a read metric, so data already claimed by a collector is not marked dirty
            // behind its back; use forceDirty to override.
            return this.fStatus.compareAndSet(kStandBy, kDirty);
        }

        /// <summary>
        /// Marks an existing metric as "dirty", so that it won't be reported
        /// along with other non-dirty metrics.
        /// 
        /// This method overrides status, regardless of what<code>status</code> is
        /// at the moment </summary>
        public void forceDirty()
        {
            this.fStatus.set_Renamed(kDirty);
        }
	
        /// <summary>
        /// Tries to change the status to read, so that a new collector can
        /// take it after being read.
        /// This method only succeeds if the metric was in standby mode before
        /// returns true if metric was marked as read and returns false otherwise.
        /// </summary>
        public bool markRead()
        {
            // Only a standby metric can be claimed, so when two collectors race the
            // compare-and-set lets just one of them win; a dirty or already read metric gives
            // false.
            bool result = this.fStatus.compareAndSet(kStandBy, kRead);
            // The flag is set only by a successful claim, so a failed attempt leaves it as it was.
            if (result)
            {
                this.fIsRead = true;
            }
            return result;
        }

        /// <summary>
        /// Whether this particular metric has been consumed through Metric#markRead.
        /// return true if metric has been consumed through Metric#markRead
        /// </summary>
        public bool isRead()
        {
            return this.fIsRead;
        }
    

	}

}
