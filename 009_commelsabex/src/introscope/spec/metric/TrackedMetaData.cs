namespace com.melsabex.introscope.spec.metric
{
	using System;
	/// <summary> This superclass adds some required behavior to MetaData objects, which
	/// are values held in the various Registries that are Key-indexed tables for
	/// looking up metadata about a metric. It tracks a persistent id, if the
	/// metric is 'permanent', and the time range in which the metric was seen.
	/// A permanent metric is one whose unique id is saved on disk as belonging
	/// to a specific metric.
	/// 
	/// </summary>
	
	public abstract class TrackedMetaData
	{
		public const int kInvalidID = -1;
		
		/// <summary> Returns <tt>true</tt>  if the id of this TrackedMetaData is NOT
		/// TrackedMetaData.kInvalidID
		/// 
		/// </summary>
		/// <returns> True if the metric is persistent on disk
		/// </returns>
		public bool isPersistent()
		{
			return !(fPersistentID == kInvalidID);
		}
		
		/// <summary> Returns the id of the metric as a persistent id, if it has been designated
		/// persistent earlier
		/// 
		/// </summary>
		/// <returns> id - TrackedMetaData.kInvalidID on failure
		/// </returns>
		public int getPersistentID()
		{
			return fPersistentID;
		}
		
		/// <summary> Use this to set the ID of the metadata (which may include the ABSENCE of
		/// an actual persistent ID, and so this method can actually be used to unset
		/// the id.) too.
		/// 
		/// </summary>
		/// <param name="id"> the id, or TrackedMetaData.kInvalidID to unset it
		/// </param>
		public void  setPersistentID(int id)
		{
			fPersistentID = id;
		}
		
		public int getLastSeenStartTimeSec()
		{
			return fLastSeenStart;
		}
		
		public int getLastSeenEndTimeSec()
		{
			return fLastSeenEnd;
		}
		
		/// <summary> This method should be called by a Registry to increase or decrease previously
		/// set values if they exceed new parameters.
		/// </summary>
		public void  noticeExists(int startTimeSec, int endTimeSec)
		{
			// The range starts at MaxValue..MinValue, so the first call sets both ends. After that
			// the range only widens.
			if (startTimeSec < fLastSeenStart)
			{
				fLastSeenStart = startTimeSec;
			}
			if (endTimeSec > fLastSeenEnd)
			{
				fLastSeenEnd = endTimeSec;
			}
		}
		
		
		[NonSerialized]
		private volatile int fPersistentID = kInvalidID;

		[NonSerialized]
		private int fLastSeenStart = int.MaxValue;
		[NonSerialized]
		private int fLastSeenEnd = int.MinValue;

		protected TrackedMetaData()
		{
		}
	}
}
