/*
 * Collects gatherer elements that many threads update at once, spreading writes over a fixed array
 * of atomic stripes plus an overflow queue, and merges them into one result when read. An update
 * takes the element out of its stripe, applies the updater and tries to put it back. If another
 * thread refilled the stripe in the meantime, or the stripe was already empty, the element goes to
 * the queue instead. A read swaps a fresh factory instance into every stripe, drains the queue and
 * merges everything, so each read takes what was written since the previous one. The fTouched flag
 * records activity between reads for the harvesting checks.
 */
using System.Collections.Concurrent;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.introscope.agent.trace.cas
{
    /// <summary>
    /// SharedDataStructure4 is for an IUpdater which will only merge with its previous
    /// value when offering the result.
    /// </summary>
    public class SharedDataStructure4 : IInstanceFactoryRepository
    {
        /// <summary>
        /// Overflow elements from offer and update that could not go back into a stripe; read
        /// drains it and cleanup compacts or clears it.
        /// </summary>
        private ConcurrentLinkedQueue concurrentElements;
        /// <summary>
        /// One slot per stripe; a slot is null while an update or get holds its element, and read
        /// or reset refills it with a fresh instance rather than null.
        /// </summary>
        private AtomicReference[] singleElement;
        private ISharedElement kInstancer;
        private int fNumberOfStripes;
        private volatile bool fShutOff = false;
        /// <summary>
        /// Set by writes, gets, offers and resets and cleared by read; starting true makes a new
        /// structure count as changed until its first read.
        /// </summary>
        private volatile bool fTouched = true;


        public SharedDataStructure4(ISharedElement instance)
        {
            fNumberOfStripes = 1;
            concurrentElements = new ConcurrentLinkedQueue();
            singleElement =
                new AtomicReference[fNumberOfStripes];
            kInstancer = instance;
            setStructures();
        }

        /// <summary>
        /// numberOfStripes must be positive: zero leaves an empty array and makes update divide by
        /// zero, and a negative value fails when the array is created.
        /// </summary>
        public SharedDataStructure4(ISharedElement instance, int numberOfStripes)
        {
            fNumberOfStripes = numberOfStripes;
            concurrentElements = new ConcurrentLinkedQueue();
            singleElement =
                new AtomicReference[fNumberOfStripes];
            kInstancer = instance;
            setStructures();
        }

        private void setStructures()
        {
            for( int i = 0; i < fNumberOfStripes; i++ )
            {
                singleElement[i] =
                    new AtomicReference(kInstancer.getSharedElementInstance());
            }

        }

        /// <summary>
        /// Queued data is dropped and every stripe gets a fresh instance; an update holding a
        /// stripe's element at that moment later finds the slot full and queues its element
        /// instead.
        /// </summary>
        private void resetStructures()
        {
            concurrentElements.clear();
            for( int i = 0; i < fNumberOfStripes; i++ )
            {
                singleElement[i].set_Renamed( kInstancer.getSharedElementInstance() );
            }

        }

        /// <summary>
        /// The element goes to stripe 0 only if that stripe is empty; otherwise it joins the queue,
        /// so nothing offered is dropped.
        /// </summary>
        public virtual void offer( ISharedElement offered )
        {
            fTouched = true;
            if( !singleElement[0].compareAndSet( null, offered ) )
            {
                concurrentElements.offer( offered );
            }

        }

        public virtual ISharedElement get_Renamed()
        {
            fTouched = true;
            return privateget( 0 );
        }

        /// <summary>
        /// Takes the element out of the stripe, leaving it null, then falls back to the queue and
        /// then to a new factory instance. The result is therefore not null as long as the factory
        /// returns non-null instances.
        /// </summary>
        public virtual ISharedElement privateget( int slot )
        {
            ISharedElement instance = (ISharedElement)( singleElement[slot].getAndSet( null ) );
            if( instance == null )
            {
                instance = (ISharedElement)concurrentElements.poll();
            }
            if( instance == null )
            {
                instance = kInstancer.getSharedElementInstance();
            }
            return instance;
        }

        public virtual void reset()
        {

            fTouched = true;
            resetStructures();
        }

        public virtual ISharedElement read()
        {
            ISharedElement result = kInstancer.getSharedElementInstance();
            return read( result );
        }

        /// <summary>
        /// Stripes are merged first, then the queue. events counts only queued elements, so three
        /// queued elements give the callback 3 whatever the stripe count.
        /// </summary>
        public virtual ISharedElement read( IRepositorySustainabilityCallback callback )
        {
            ISharedElement result = kInstancer.getSharedElementInstance();
            int events = 0;

            for( int i = 0; i < fNumberOfStripes; i++ )
            {
                ISharedElement element = (ISharedElement)(singleElement[i].getAndSet( kInstancer.getSharedElementInstance() ));
                if( element != null )
                {
                    result.merge( element );
                }
            }

            while( true )
            {
                ISharedElement element = (ISharedElement)( concurrentElements.poll() );
                if( element == null )
                {
                    break;
                }
                events++;
                result.merge( element );
            }
            fTouched = false;
            callback.onRead( events );
            return result;
        }

        public virtual ISharedElement read( ISharedElement result )
        {
            for( int i = 0; i < fNumberOfStripes; i++ )
            {
                ISharedElement element = (ISharedElement)(singleElement[i].getAndSet( kInstancer.getSharedElementInstance() ));
                if( element != null )
                {
                    result.merge( element );
                }
            }

            while( true )
            {
                ISharedElement element = (ISharedElement)concurrentElements.poll();
                if( element == null )
                {
                    break;
                }
                result.merge( element );
            }
            fTouched = false;
            return result;
        }

        public virtual IRepository getInstance( ISharedElement instance )
        {
            return new SharedDataStructure4( instance, fNumberOfStripes );
        }

        public void update( IUpdater updater, long value_Renamed, long startTime, int h )
        {
            // Masking with Int32.MaxValue clears the sign bit so the remainder is never negative;
            // h = -1 gives 2147483647, which with 4 stripes selects slot 3.
            int slotNumber = ( h & System.Int32.MaxValue ) % fNumberOfStripes;
            AtomicReference re = singleElement[slotNumber];

            fTouched = true;
            ISharedElement element = (ISharedElement)(re.getAndSet( null ));
            // Another thread holds this stripe, so the update works on a queued or new element and
            // always leaves it in the queue.
            if( element == null )
            {
                element = (ISharedElement)concurrentElements.poll();
                if( element == null )
                {
                    element = kInstancer.getSharedElementInstance();
                }
                updater.update( (IGathererElement)element, value_Renamed, startTime );
                concurrentElements.offer( element );
            }
            else
            {

                updater.update( (IGathererElement)element, value_Renamed, startTime );
                // The element is put back only if the slot is still empty; a read or reset may
                // have filled it, and then queuing keeps its data for a later read.
                if( !re.compareAndSet( null, element ) )
                {
                    concurrentElements.offer( element );
                }
            }

        }

        public virtual bool hasNotChanged()
        {
            return !fTouched;
        }

        /// <summary>
        /// A structure is harvested when its elements are not consumed on read, or when it was
        /// touched since the last read.
        /// </summary>
        public virtual bool shouldBeHarvested()
        {
            return !this.kInstancer.shouldBeConsumendOnRead() || fTouched;
        }

        /// <summary>
        /// endTime is ignored, and hash 0 sends every such update to stripe 0.
        /// </summary>
        public virtual void update( IUpdater updater, long value_Renamed, long startTime, long endTime )
        {
            update( updater, value_Renamed, startTime, 0 );
        }

        public virtual ISharedElement getSharedElementInstance()
        {
            return kInstancer.getSharedElementInstance();
        }

        /// <summary>
        /// With offerBack, all queued elements are folded into the first one polled and that single
        /// element is queued back, leaving the stripes alone; without it, queued data is discarded.
        /// </summary>
        public virtual void cleanup( bool offerBack )
        {
            ISharedElement result = null;
            if( offerBack )
            {
                while( true )
                {
                    ISharedElement element = (ISharedElement)concurrentElements.poll();
                    if( element == null )
                    {
                        break;
                    }
                    else if( result == null )
                    {
                        result = element;
                    }
                    else
                    {
                        result.merge( element );
                    }
                }
                if( result != null )
                {
                    concurrentElements.offer( result );
                }
            }
            else
            {
                concurrentElements.clear();
            }
        }

        public virtual void setShutOff( bool shutOff )
        {
            this.fShutOff = shutOff;
        }

        public virtual bool isShutOff()
        {
            return fShutOff;
        }

    }
}
