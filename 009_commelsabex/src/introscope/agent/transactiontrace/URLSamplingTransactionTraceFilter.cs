/*
 * Decides which transaction traces to collect so that each normalized URL is sampled at most once
 * between clears. shouldCollect picks one of sixteen static hash sets from the URL's hash code,
 * records URLs it has not seen yet, and stores its decision in a per-thread flag that passesFilter
 * reads later. With randomization on, only about one call in ten reaches the set check. A single
 * static URLMapCleaner, registered on the agent's common heartbeat, empties every set once per
 * sampling period. A configuration listener turns sampling on or off and updates that period when
 * properties change.
 */
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.introscope.spec.server.transactiontrace;
using com.melsabex.util;
using com.melsabex.util.datetime;
using com.melsabex.util.feedback;
using com.melsabex.util.heartbeat;
using com.melsabex.util.properties;
using com.melsabex.util.text;


namespace com.melsabex.introscope.agent.transactiontrace
{

	/// <summary> Collects normalized URLs once for the duration of a given time interval.
	/// 
	/// </summary>
	public class URLSamplingTransactionTraceFilter:ASamplingFilter
	{
		private void  InitBlock()
		{
		    // Each thread's flag starts as false; shouldCollect sets it and passesFilter reads it.
		    fCollect = new AnonymousClassThreadLocal(this);
		}
		/// <summary>
		/// Holds the configured period in seconds multiplied by 1000.
		/// </summary>
		private long fSamplingPeriodInMillis;
		private IModuleFeedbackChannel fFeedback;
		private IStringLocalizer fLocalizer;
		private bool fUseRandomization;
		private bool fSamplingEnabled;
		private ThreadLocalGlue fCollect;

		/// <summary> Maps of normalized URL. Multiple maps are used to reduce contention on any one "shared" resource.
		/// 
		/// </summary>
		private static SetGlue[] urlSet;

		/// <summary> List of maximum sets; gives the user some control over the actual memory used by the urlSet maps</summary>
		private const int kUrlSetListSize = 16;

		/// <summary> Bit mask for the HashMap list size is a power of two</summary>
		private const int kUrlSetListBitField = kUrlSetListSize - 1;

		/// <summary> Single URLMapCleaner instance per jvm; tied to a specific agent</summary>
		private static URLMapCleaner fURLMapCleaner;

		/// <summary> default sampling period in seconds</summary>
		public static readonly int kDefaultSamplingPeriodInSeconds = KDateTimeConstants.kSecondsPerHour;

		public URLSamplingTransactionTraceFilter(IModuleFeedbackChannel feedback, IStringLocalizer localizer, IAgent agent)
		{
			InitBlock();
			fFeedback = feedback;
			fLocalizer = localizer;
			fAgent = agent;
			IndexedProperties props = agent.IAgent_getIndexedProperties();
			
			// Sampling defaults to enabled. When it is disabled, initialize is skipped, so no
			// cleaner is created yet.
			fSamplingEnabled = props.safeGetBooleanProperty("introscope.agent.transactiontracer.sampling.enabled", true, fFeedback, fLocalizer);
			if (fSamplingEnabled)
			{
				initialize(props);
			}

			// Registered last, so configuration changes are handled only after the fields above
			// are set.
			fChangeListener = new AnonymousClassIConfigurationListener(this);
			fAgent.addConfigurationListener(fChangeListener);
		}

		private void  checkForSamplingEnablingChanges(IndexedProperties props)
		{
			bool newSamplingEnabled = props.safeGetBooleanProperty("introscope.agent.transactiontracer.sampling.enabled", true, fFeedback, fLocalizer);
			// Acts only when the setting actually flips.
			if (newSamplingEnabled != fSamplingEnabled)
			{
				fSamplingEnabled = newSamplingEnabled;
				if (newSamplingEnabled)
				{
					this.initialize(props);
					fAgent.IAgent_getModuleFeedback().info("Url Sampling has been enabled");
				}
				else
				{
					// The lock on the Type object is shared by all instances and guards the static
					// cleaner. Disabling only drops the cleaner reference; the URL sets keep their
					// contents.
					lock (GetType())
					{
						fURLMapCleaner = null;
					}
					fAgent.IAgent_getModuleFeedback().info("Url Sampling has been disabled");
				}
			}
		}

		private void  checkForSamplingPeriodChanges(IndexedProperties props)
		{
			// For example, a property value of 60 gives 60000 ms. This runs even while sampling is
			// disabled.
			long newSamplingPeriodInMillis = props.safeGetPositiveIntProperty("introscope.agent.transactiontracer.sampling.periodinseconds", kDefaultSamplingPeriodInSeconds, fAgent.IAgent_getModuleFeedback(), fAgent.IAgent_getStringLocalizer()) * 1000;
			if (fSamplingPeriodInMillis != newSamplingPeriodInMillis)
			{
				fSamplingPeriodInMillis = newSamplingPeriodInMillis;
				// Holds the same class-wide lock as initialize, so the cleaner cannot be swapped
				// while its period is being changed.
				lock (GetType())
				{
					if (fURLMapCleaner != null)
					{
						fURLMapCleaner.fBehavior.IRegisteredBehavior_setPeriod(fSamplingPeriodInMillis);
					}
				}
				fAgent.IAgent_getModuleFeedback().info("Url Sampling period has been updated to " + fSamplingPeriodInMillis.ToString());
			}
		}
		
		private void  initialize(IndexedProperties indexedProperties)
		{
			fUseRandomization = indexedProperties.safeGetBooleanProperty("introscope.agent.transactiontracer.sampling.randomize", true, fFeedback, fLocalizer);
			fSamplingPeriodInMillis = indexedProperties.safeGetPositiveIntProperty("introscope.agent.transactiontracer.sampling.periodinseconds", kDefaultSamplingPeriodInSeconds, fFeedback, fLocalizer) * 1000;
			// The cleaner is static, so it is created only once for all instances, using the
			// period of whichever instance gets here first.
			lock (GetType())
			{
				if (fURLMapCleaner == null)
				{
					fURLMapCleaner = new URLMapCleaner(fAgent, fSamplingPeriodInMillis);
				}
			}
		}


		private int getIndex(System.Object key)
		{
			int index = 0;
			if (key != null)
			{
				// Masking with 15 keeps the index in 0..15 even for negative hash codes; for
				// example, a hash of -1 gives 15. A null key maps to set 0.
				index = key.GetHashCode() & kUrlSetListBitField;
			}
			return index;
		}

		/// <param name="key">Normalized URL chosed for look up the apropriate map
		/// </param>
		private SetGlue getURLSet(System.Object key)
		{
			return urlSet[getIndex(key)];
		}

		public override int ITransactionTraceFilter_getFilterType()
		{
			return -1;
		}
		
		public override bool ITransactionTraceFilter_passesFilter(TransactionComponentData root)
		{
			// Reads the decision that the last shouldCollect call on this same thread stored, so
			// shouldCollect must run first on that thread.
			return fSamplingEnabled && ((BooleanGlue) fCollect.getValue()).booleanValue();
		}
		
		public override bool shouldCollect(MapGlue parameters)
		{
			// When sampling is disabled, this returns false and leaves the thread flag as it was;
			// passesFilter still fails because of fSamplingEnabled.
			bool result = false;

			// if the URL is not set or is not normalized
			// do not collect the trace
			if (fSamplingEnabled)
			{
				// A parameter map without a "Normalized URL" entry leads to no collection.
				System.String url = (System.String) parameters.getValue("Normalized URL");

				if (url == null)
				{
					fCollect.setValue(BooleanGlue.kFalse);
					return false;
				}

				// randomization is to avoid any biased occurences
				int random = this.random.nextInt(10);
			
				// to make sure that all cases are not sampled
				// if randomization occurs >=10 of randoms should return 3 
				if (fUseRandomization && random != 3)
				{
					// nextInt(10) yields 0..9, and nine of those values end here, so with
					// randomization about one call in ten goes on to the set check.
					fCollect.setValue(BooleanGlue.kFalse);
					return false;
				}
				
				SetGlue existingValues = getURLSet(url);
				
				// Holding the set's lock makes the contains-then-add check atomic, so only one
				// thread wins a given URL.
				lock(existingValues)
				{
					if (existingValues.contains(url))
					{
						fCollect.setValue(BooleanGlue.kFalse);
						return false;
					}
					else
					{
						// Records the URL as seen; later calls return false for it until the
						// cleaner or clearSingleEntry removes it.
						existingValues.add(url);
						fCollect.setValue(BooleanGlue.kTrue);
						return true;
					}
				}
			}
			
			return result;
		}
		
		/// <summary>
		/// Re-registers the cleaner with the new period but leaves fSamplingPeriodInMillis
		/// unchanged, and does not take the class lock.
		/// </summary>
		public virtual void  setDefaultSamplingPeriod(long samplingPeriodInMillis)
		{
			if (fURLMapCleaner != null)
			{
				fURLMapCleaner.setNewSamplingPeriod(samplingPeriodInMillis);
			}
		}

		public override System.String ITransactionTraceFilter_getLocalizedDescription(IStringLocalizer localizer)
		{
			return null;
		}
		
		public override void  ITransactionTraceFilter_write(DataOutputGlue out_Renamed)
		{
		}

		public override System.String ITransactionTraceFilter_getLocalizedStatusMessage(IStringLocalizer localizer)
		{
			return null;
		}

		public override System.String ITransactionTraceFilter_getLocalizedStatusMessage(IStringLocalizer localizer, System.Globalization.CultureInfo locale)
		{
			return null;
		}
		
		public override bool isHeadFilter()
		{
			return true;
		}


		/// <summary>
		/// Removing the URL lets it be sampled again on a later call, still subject to
		/// randomization. The call does nothing when sampling is disabled.
		/// </summary>
		public virtual void  clearSingleEntry(System.String URLName)
		{
			if (fSamplingEnabled)
			{
				SetGlue existingValues = getURLSet(URLName);
				
				lock(existingValues)
				{
					existingValues.remove(URLName);
				}
			}
		}
		
		/// <summary> Debug method for clearing all entries in the cache.  The stored data
		/// is cleared but not client data such as the random number generator.
		/// </summary>
		public virtual void  debug_clearAll()
		{
			// Each set is cleared under its own lock, the same way the cleaner does it.
			for (int i = 0; i < urlSet.Length; i++)
			{
				lock (urlSet[i])
				{
					urlSet[i].clear();
				}
			}
		}
		 
		/// <param name="b">true use randomization setting, false otherwise
		/// 
		/// </param>
		public virtual void  debug_setRandomization(bool b)
		{
			fUseRandomization = b;
		}

		#region Static Constructor
		/// <summary>
		/// Builds the sixteen sets once for the type; all instances share them.
		/// </summary>
		static URLSamplingTransactionTraceFilter()
		{
			kDefaultSamplingPeriodInSeconds = KDateTimeConstants.kSecondsPerHour;
			urlSet = new SetGlue[kUrlSetListSize];
            for (int i = 0; i < kUrlSetListSize; ++i)
                urlSet[i] = new HashSetGlue();
		}
		#endregion



		internal class AnonymousClassThreadLocal:ThreadLocalGlue
		{
			private void  InitBlock(URLSamplingTransactionTraceFilter enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			private URLSamplingTransactionTraceFilter enclosingInstance;
			public URLSamplingTransactionTraceFilter Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			
			public AnonymousClassThreadLocal(URLSamplingTransactionTraceFilter enclosingInstance):base()
			{
				InitBlock(enclosingInstance);
			}
			/// <summary>
			/// A thread that has never run shouldCollect therefore does not pass the filter.
			/// </summary>
			protected override System.Object initialValue()
			{
				return BooleanGlue.kFalse;
			}
		}
		private class AnonymousClassIConfigurationListener : IConfigurationListener
		{
			public AnonymousClassIConfigurationListener(URLSamplingTransactionTraceFilter enclosingInstance)
			{
				InitBlock(enclosingInstance);
			}
			private void InitBlock(URLSamplingTransactionTraceFilter enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			private URLSamplingTransactionTraceFilter enclosingInstance;
			public URLSamplingTransactionTraceFilter Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}

			}
			/// <summary>
			/// The enabling check runs first. If it calls initialize, the period field is already
			/// refreshed, so the period check that follows finds no difference and skips the
			/// update.
			/// </summary>
			public virtual void onChange(IndexedProperties props)
			{
			    Enclosing_Instance.checkForSamplingEnablingChanges(props);
			    Enclosing_Instance.checkForSamplingPeriodChanges(props);
			}
		}
		/// <summary> Responsible for removing all entries from the map</summary>
		private class URLMapCleaner:ITimestampedRunnable
		{
			public IRegisteredBehavior fBehavior;

			private IAgent fAgent;

			public URLMapCleaner(IAgent agent, long samplingPeriod)
			{
				fAgent = agent;
				// Keeps the handle returned by the heartbeat so the period can be changed later.
				fBehavior = agent.IAgent_getCommonHeartbeat().addBehavior(this, "URLMapCleaner", true, samplingPeriod, true);
			}

			public virtual void  setNewSamplingPeriod(long samplingPeriod)
			{
				// The period is changed by removing the current behavior and registering a new
				// one.
				fAgent.IAgent_getCommonHeartbeat().removeBehavior(fBehavior);
				fBehavior = fAgent.IAgent_getCommonHeartbeat().addBehavior(this, "URLMapCleaner", true, samplingPeriod, true);
			}

			public virtual void  ITimestampedRunnable_execute(long nowInMillis)
			{
				// Empties every set under its own lock, so every URL can be sampled again in the
				// next period.
				for (int i = 0; i < urlSet.Length; i++)
				{
					lock (urlSet[i])
					{
						urlSet[i].clear();
					}
				}
			}
		}

		//Random number generator
		private com.melsabex.dotnetglue.java.util.RandomGlue random = new com.melsabex.dotnetglue.java.util.RandomGlue();
		private IAgent fAgent;
		private com.melsabex.util.IConfigurationListener fChangeListener;
	}
}
