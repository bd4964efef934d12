using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.introscope.agent.trace.cas
{
    /// <summary>
    /// Instance is a simple implementation of a standin for a IRepository that works
    /// for the class.
    /// </summary>
    /// <remarks>
    /// Instance is a simple implementation of a standin for a IRepository that works
    /// for the class.
    /// Although not designed for widescale use yet, Instance could serve as a basis
    /// for future approaches if certain functions were
    /// modified.
    /// </remarks>
    public class ListSharedDataStructure : IRepository
    {
        private volatile bool fShutOff = false;
        private ISharedElement kInstancer;
        private ConcurrentLinkedQueue offeredUpdates = new ConcurrentLinkedQueue();
        private AtomicReference sharedValue = new AtomicReference();

        /// <summary>
        /// The instancer supplies fresh empty elements; without one (the parameterless
        /// constructor) the structure holds only the elements offered to it.
        /// </summary>
        public ListSharedDataStructure(ISharedElement instance)
        {
            kInstancer = instance;
            reset();
        }

        public ListSharedDataStructure() : this(null)
        {
        }

        /// <summary>
        /// Drains every queued update into the offered element, then queues it alone, so after the
        /// call the queue holds only this merged element, which also becomes the shared value.
        /// </summary>
        public virtual void offer(ISharedElement offered)
        {
            while (true)
            {
                ISharedElement enq = (ISharedElement) offeredUpdates.poll();
                if (enq == null)
                {
                    break;
                }
                offered.merge(enq);
            }
            offeredUpdates.add(offered);
            sharedValue.set_Renamed(offered);
        }

        public override string ToString()
        {
            return ThreadGlue.currentThread().getName() + " value = " + (sharedValue.get_Renamed())?.ToString();
        }

        /// <summary>
        /// Takes the queued element out so the caller owns it, or hands out a fresh empty one when
        /// nothing is queued (null without an instancer).
        /// </summary>
        public virtual ISharedElement get_Renamed()
        {
            ISharedElement existing = (ISharedElement) offeredUpdates.poll();
            if (existing == null)
            {
                return kInstancer?.getSharedElementInstance();
            }
            return existing;
        }

        public virtual ISharedElement read(ISharedElement result)
        {
            // Swaps in a fresh element in one step so updates offered later go to the new value
            // and none is read twice.
            ISharedElement finalSet = (ISharedElement) sharedValue.getAndSet(kInstancer.getSharedElementInstance());
            offeredUpdates.remove(finalSet);
            result.merge(finalSet);
            return result;
        }

        public virtual ISharedElement read()
        {
            ISharedElement finalSet = (ISharedElement) sharedValue.get_Renamed();
            reset();
            return finalSet;
        }

        public virtual void reset()
        {
            sharedValue.set_Renamed(kInstancer?.getSharedElementInstance());
        }

        public virtual void update(IUpdater updater, long value, long startTime, int hashcode)
        {
            // The element leaves the queue while being updated and goes back merged through offer.
            ISharedElement element = get_Renamed();
            updater.update((IGathererElement) element, value, startTime);
            offer(element);
        }

        public virtual bool hasNotChanged()
        {
            return false;
        }

        public virtual void update(IUpdater updater, long value, long startTime, long endTime)
        {
            update(updater, value, startTime, 0);
        }

        public virtual ISharedElement read(IRepositorySustainabilityCallback callback)
        {
            return read();
        }

        public virtual bool shouldBeHarvested()
        {
            return true;
        }

        public virtual void cleanup(bool offerBack)
        {
            if (offerBack)
            {
                // With offerBack the queued updates are dropped but the shared value is kept;
                // without it the shared value is reset and the queue kept.
                offeredUpdates.clear();
            }
            else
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

	/// <summary>
    /// Instance is the base implementation of an IReader for Instance.IPRecord.
	/// </summary>
	/// <remarks>
    /// Instance is the base implementation of an IReader for Instance.IPRecord.
    /// It is an implementation that is meant to be used with a Repository of single
	/// threads (that should not run concurrently with read), or a
	/// ListSharedDataStructure for containing the offered elements.  It should not
	/// be run concurrently with other read, or
	/// <see cref="ListSharedDataStructure.get_Renamed()">ListSharedDataStructure.get_Renamed()</see>
	/// operations.
	/// To handle more formats, or concurrent ones, subclass Instance.IPRecord or implement
	/// an IReader.
	/// </remarks>
	public abstract class Reader
	{
		protected internal abstract void merge(ISharedElement bookmark, ISharedElement element);

		private IRepository structure;

		public Reader(IRepository structure)
		{
			this.structure = structure;
		}

		/// <summary>
		/// Takes one element from the repository, merges it into the target and resets the
		/// repository if that element asks to be consumed; a null element leaves both unchanged.
		/// </summary>
		public void read(ISharedElement threadSafeRepository)
		{
			// not allowed to block
			ISharedElement local = structure.get_Renamed();
			if (local != null)
			{
				merge(threadSafeRepository, local);
				if (local.shouldBeConsumendOnRead())
				{
					structure.reset();
				}
			}
		}
	}
}
