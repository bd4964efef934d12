/*
 * Shares one status-based element between writers and the reader, using the element's dirty mark
 * as a spin lock instead of a monitor. Each access loops on markDirty until it returns true, works
 * on the element, then calls markClean to release it. get_Renamed takes the mark and returns the
 * element, and offer is what releases it, so the two must be called in pairs. The repository keeps
 * no touched flag, so it always reports itself changed and harvestable.
 */
using com.melsabex.dotnetglue.java.lang;

namespace com.melsabex.introscope.agent.trace.cas
{
    /// <summary>
    /// SharedDataStructureCAS is the shared data structure used to share information
    /// between consumer and writers but instead of using the classic locking
    /// schema, it spins on the element's dirty mark.
    /// 
    /// </summary>
    /// <seealso cref="SharedDataStructure">
    /// </seealso>
    public class SharedDataStructureCAS : IInstanceFactoryRepository
    {

        /// <summary>
        /// The one live element; kInstancer is used only to make fresh result elements and to
        /// supply the consume flag.
        /// </summary>
        private IStatusBasedSharedElement sharedValue;
        private IStatusBasedSharedElement kInstancer;
        private volatile bool fShutOff = false;

        public SharedDataStructureCAS( IStatusBasedSharedElement instance )
        {
            kInstancer = instance;
            sharedValue = (IStatusBasedSharedElement)instance.getSharedElementInstance();
        }


        public virtual void offer( ISharedElement offered )
        {
            // Releases the mark taken by get_Renamed; the argument is ignored.
            sharedValue.markClean();
        }

        public override string ToString()
        {
            return ThreadGlue.currentThread().getName() + " value = " + sharedValue?.ToString();
        }

        public virtual ISharedElement get_Renamed()
        {
            while( !sharedValue.markDirty() ) ;
            return sharedValue;
        }

        public virtual void reset()
        {
            // Resets the element without taking the mark.
            sharedValue.reset();
        }

        public virtual ISharedElement read()
        {
            ISharedElement result = kInstancer.getSharedElementInstance();
            return read( result );
        }

        public virtual ISharedElement read( ISharedElement result )
        {
            // The consume flag is read before the mark is taken; the merge and the clear or bounds
            // restart then both happen while the mark is held, so no update falls between them.
            bool shouldBeConsumed = kInstancer.shouldBeConsumendOnRead();
            while( !sharedValue.markDirty() ) ;
            result.merge( sharedValue );
            if( shouldBeConsumed )
            {
                sharedValue.reset();
            }
            else
            {
                sharedValue.resetMinMax();
            }
            sharedValue.markClean();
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

            while( !sharedValue.markDirty() ) ;
            updater.update( (IGathererElement)sharedValue, value_Renamed, startTime );
            sharedValue.markClean();
        }

        public virtual bool hasNotChanged()
        {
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
