/*
 * Shares one element, obtained from the factory's getCASInstance, between writers and the reader,
 * with no lock or mark in this class. Updates hand the element straight to the updater. A read
 * merges it into a result and then clears it or restarts its bounds, leaving any coordination
 * between those steps to the element itself. Element-level offer and get are unsupported and
 * throw.
 */
using com.melsabex.dotnetglue.java.lang;

namespace com.melsabex.introscope.agent.trace.cas
{

    /// <summary>
    /// SharedDataStructureCAS2 is used to share a single element between consumer and
    /// writers without the classic locking schema.
    /// 
    /// </summary>
    /// <seealso cref="SharedDataStructure">
    /// </seealso>
    public class SharedDataStructureCAS2 : IInstanceFactoryRepository
    {

        /// <summary>
        /// The live element all updates go to; kInstancer supplies the consume flag and new element
        /// instances.
        /// </summary>
        private ICASSharedElement sharedValue;
        private ICASSharedElement kInstancer;
        private volatile bool fShutOff = false;

        public SharedDataStructureCAS2( ICASSharedElement instance )
        {
            kInstancer = instance;
            sharedValue = kInstancer.getCASInstance();
        }

        public virtual void offer( ISharedElement offered )
        {
            throw new System.SystemException( "Method offer is not implemented" );
        }

        public override string ToString()
        {
            return ThreadGlue.currentThread().getName() + " value = " + sharedValue?.ToString();
        }

        public virtual ISharedElement get_Renamed()
        {
            throw new System.SystemException( "Method offer is not implemented" );
        }

        public virtual void reset()
        {
            sharedValue.reset();
        }

        public virtual ISharedElement read()
        {
            // The empty result element is made by the shared element itself rather than by
            // kInstancer.
            ISharedElement result = sharedValue.getSharedElementInstance();
            return read( result );
        }

        public virtual ISharedElement read( ISharedElement result )
        {
            // Merges the live element into result, then clears it when the factory says elements
            // are consumed on read, and otherwise keeps its value and restarts its bounds.
            bool shouldBeConsumed = kInstancer.shouldBeConsumendOnRead();
            result.merge( sharedValue );
            if( shouldBeConsumed )
            {
                sharedValue.reset();
            }
            else
            {
                sharedValue.resetMinMax();
            }
            return result;
        }

        public virtual IRepository getInstance( ISharedElement instance )
        {
            // Returns a SharedDataStructure built on the given instance, not another instance of
            // this class.
            return new SharedDataStructure( instance );
        }

        public virtual void update( IUpdater updater, long value_Renamed, long startTime,
                int hashcode )
        {
            // hashcode is unused; every update goes to the one shared element.
            updater.update( (IGathererElement)sharedValue, value_Renamed, startTime );
        }

        public virtual bool hasNotChanged()
        {
            // No touched flag is kept, so the repository never reports itself unchanged and is
            // always harvested.
            return false;
        }

        public virtual bool shouldBeHarvested()
        {
            return true;
        }

        public virtual void update( IUpdater updater, long value_Renamed, long startTime, long endTime )
        {
            update( updater, value_Renamed, startTime, 0 );
        }

        public virtual ISharedElement read( IRepositorySustainabilityCallback callback )
        {

            // The callback is ignored and onRead is never called.
            return read();
        }

        public virtual ISharedElement getSharedElementInstance()
        {
            return kInstancer.getSharedElementInstance();
        }

        public virtual void cleanup( bool offerBack )
        {
            // Only a cleanup without offerBack does anything, and then it resets the shared
            // element.
            if( !offerBack )
            {
                reset();
            }

        }

        public virtual void setShutOff( bool shutOff )
        {
            fShutOff = shutOff;
        }

        public virtual bool isShutOff()
        {
            return fShutOff;
        }

    }
}
