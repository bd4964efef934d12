namespace com.melsabex.introscope.agent.trace.cas
{
	using ThreadGlue = com.melsabex.dotnetglue.java.lang.ThreadGlue;

	/// <summary>
	/// This class is the synchronized (thread-safe) version of the DataStructure class.
	/// </summary>
	public class SynchronizedDataStructure : IRepository
	{
		/// <summary>
		/// Holds the merged value; null after get_Renamed() hands it out and until offer() or
		/// reset() puts one back.
		/// </summary>
		private ISharedElement sharedValue;
		/// <summary>
		/// Prototype instance used to create fresh shared elements.
		/// </summary>
		private ISharedElement kInstancer;
		/// <summary>
		/// Volatile so a flag set on one thread is seen by readers on others without taking the
		/// lock.
		/// </summary>
		private volatile bool fShutOff;

		/// <param name="instance">
		///            Is the prototype of the SharedMetricValue </param>
		public SynchronizedDataStructure(ISharedElement instance) : base()
		{
			kInstancer = instance;
			// The structure starts holding a fresh element, so the first read or update has
			// something to merge into.
			sharedValue = kInstancer.getSharedElementInstance();
		}

		public virtual void offer(ISharedElement offered)
		{
			lock (this)
			{
				// When the value has been taken out, the offered element becomes the stored value
				// rather than being merged.
				if (sharedValue == null)
				{ // offered.merge(null) is the same as nothing happened
					sharedValue = offered; // so is sharedValue.merge(null) (it was null)
				}
				else
				{
					sharedValue.merge(offered);
				}
			}
		}

		public override string ToString()
		{
			// Reads sharedValue without the lock, so the text may show a value that another thread
			// is changing at that moment.
			return ThreadGlue.currentThread().getName() + " value = " + sharedValue?.ToString();
		}

		/// <summary>
		/// Takes the current <tt>internal</tt> value out of the structure. If no value is available anymore a
		/// new one is created from the prototype instance.
		/// </summary>
		/// <returns> thread-safe fresh SharedMetricValue </returns>
		public virtual ISharedElement get_Renamed()
		{
			// Taking out the value and clearing the field must be one step, or two callers could
			// receive the same element.
			lock (this)
			{
				ISharedElement result = sharedValue;
				if (result == null)
				{
					// Nothing is stored here, so the caller gets a fresh element and the field
					// stays null.
					return kInstancer.getSharedElementInstance();
				}
				else
				{
					// Ownership passes to the caller; the structure stays empty until that element
					// or another is offered back.
					sharedValue = null;
					return result;
				}
			}
		}

		/// <summary>
		/// Drops the current value and replaces it with a fresh one. This method guarantees that for times greater than
		/// <tt>lastReset</tt> all new values will be stored and gathered.
		/// </summary>
		public virtual void reset()
		{
			lock (this)
			{
				// Replaces whatever was stored, so values merged before this call are dropped.
				sharedValue = kInstancer.getSharedElementInstance();
			}
		}

		/// <summary>
		/// This method reads the internally stored value. Basically it gets a copy of an instance, and merges the result
		/// with the current local shared value.
		/// </summary>
		/// <returns> the fresh SharedMetricValue </returns>
		/// <seealso cref= read(ISharedElement) </seealso>
		public virtual ISharedElement read()
		{
			lock (this)
			{
				// The lock is re-entrant, so the nested calls to get_Renamed() and read(result)
				// take the same monitor without blocking.
				ISharedElement val = get_Renamed();
				// Builds a fresh element from the one taken out, to serve as the target that
				// read(result) merges into.
				ISharedElement b = val.getSharedElementInstance();
				offer(val);
				return read(b);
			}
		}

		/// <summary>
		/// <p>
		/// Updates the sharedValue on demand. If needed the result's internal values will be reset to provide <tt>lastReset</tt>
		/// garantees.
		/// </p>
		/// </summary>
		/// <param name="result">
		///            the SharedMetricValue to be updated. </param>
		public virtual ISharedElement read(ISharedElement result) // result combined with current copy
		{
			lock (this)
			{
				// This takes out the stored element; when called from read() it is the element
				// read() has just offered back.
				ISharedElement val = get_Renamed();
				// Merging comes before any reset so the caller gets the values gathered up to now.
				result.merge(val);
				// Elements consumed on read start again from zero; the rest only clear their min
				// and max.
				if (val.shouldBeConsumendOnRead())
				{
					val.reset();
				}
				else
				{
					val.resetMinMax();
					offer(val);
				}
				// A consumed element is not offered back here, so sharedValue stays null until
				// the next offer or reset.
				return result;
			}
		}

		public virtual IRepository getInstance(ISharedElement instance)
		{
			return new SynchronizedDataStructure(instance);
		}

		public virtual void update(IUpdater updater, long value, long startTime, int hashcode)
		{
			lock (this)
			{
				// The take, update and offer run under one lock so no other update can slip in
				// between.
				ISharedElement val = get_Renamed();
				updater.update((IGathererElement) val, value, startTime);
				// Puts the updated element back; if the field is still null the element becomes
				// the stored value.
				offer(val);
			}
		}

		public virtual bool hasNotChanged()
		{
			return false;
		}

		public virtual bool shouldBeHarvested()
		{
			return true;
		}

		/// <summary>
		/// endTime is not used; the call goes to the int overload with a hashcode of 0.
		/// </summary>
		public virtual void update(IUpdater updater, long value, long startTime, long endTime)
		{
			update(updater, value, startTime, 0);
		}

		public virtual ISharedElement read(IRepositorySustainabilityCallback callback)
		{
			return read();
		}

		public virtual void cleanup(bool offerBack)
		{
			// When offerBack is false, the stored value is dropped and replaced by a fresh one.
			if (!offerBack)
			{
				reset();
			}
		}

		public virtual void setShutOff(bool shutOff)
		{
			fShutOff = shutOff;
		}

		public virtual bool isShutOff()
		{
			return fShutOff;
		}
	}
}
