/*
 * Keeps counter statistics in one lock-guarded element: a running value, the number of data
 * points, the minimum and maximum since the last read, and an earliest start time. The element is
 * exposed through the repository interface, and writers change it in place through an updater or
 * through increase and decrease. A read merges it into a result element and then either clears it
 * or, for counters that keep their value across reads, only restarts bounds and count from the
 * current value. Two element types are defined: one guards plain fields with a monitor, the other
 * keeps value and count in atomics and takes the monitor mainly to move the bounds. The repository
 * itself uses the first. Element-level offer and get are not supported.
 */
using System;
using System.Collections.Concurrent;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
namespace com.melsabex.introscope.agent.trace.cas
{
    public class SharedDataStructure5 : ICounterRepository
    {
        /// <summary>
        /// The single element every write goes to directly, with no striping or queue.
        /// </summary>
        private SynchronizedCounter counter;
        /// <summary>
        /// Set by writes and resets and cleared by read; starting true means a new repository is
        /// harvested at least once.
        /// </summary>
        private volatile bool fTouched;
        private volatile bool fShutOff;

        public SharedDataStructure5( bool shouldBeConsumed )
        {
            counter = new SynchronizedCounter( shouldBeConsumed );
            fTouched = true;
        }

        /// <summary>
        /// offer and get_Renamed are unsupported here; writers use update, increase or decrease
        /// instead.
        /// </summary>
        public virtual void offer( ISharedElement offered )
        {
            throw new ApplicationException( "Not implemented" );
        }


        /// <summary>
        /// The prefix is the calling thread's name, not anything stored in the repository.
        /// </summary>
        public override string ToString()
        {
            return ThreadGlue.currentThread().getName() + " value = " + counter.getValue().ToString();
        }

        public virtual ISharedElement get_Renamed()
        {
            throw new ApplicationException( "get not implemented" );
        }


        public virtual void reset()
        {
            fTouched = true;
            counter.reset();
        }

        public virtual ISharedElement read()
        {
            ISharedElement result = counter.getSharedElementInstance();
            return read( result );
        }

        /// <summary>
        /// Merges the live counter into result, then zeroes it for consumed counters or otherwise
        /// keeps the value and restarts bounds and count from it. Example: value 7, count 3, bounds
        /// 2..9 goes into result and leaves value 7, bounds 7..7, count 0.
        /// </summary>
        public virtual ISharedElement read( ISharedElement result )
        {
            result.merge( counter );
            if( counter.shouldBeConsumendOnRead() )
            {
                counter.reset();
            }
            else
            {
                counter.resetMinMax();
            }
            fTouched = false;
            return result;
        }

        /// <summary>
        /// Returns a SharedDataStructure built on the given instance, not another instance of this
        /// class.
        /// </summary>
        public virtual IRepository getInstance( ISharedElement instance )
        {
            return new SharedDataStructure( instance );
        }

        /// <summary>
        /// hashcode is unused because all writes share one counter; the updater receives the
        /// counter itself, so its changes show in the next read.
        /// </summary>
        public virtual void update( IUpdater updater, long value_Renamed, long startTime,
                int hashcode )
        {
            fTouched = true;
            updater.update( counter, value_Renamed, startTime );
        }

        public virtual bool hasNotChanged()
        {
            return !fTouched;
        }

        public virtual void update( IUpdater updater, long value_Renamed, long startTime, long endTime )
        {
            update( updater, value_Renamed, startTime, 0 );
        }

        /// <summary>
        /// The callback is ignored and onRead is never called.
        /// </summary>
        public virtual ISharedElement read( IRepositorySustainabilityCallback callback )
        {

            return read();
        }

        /// <summary>
        /// Harvest when values are kept across reads, or when something touched the counter since
        /// the last read.
        /// </summary>
        public virtual bool shouldBeHarvested()
        {
            return !this.counter.shouldBeConsumendOnRead() || fTouched;
        }

        public virtual void increase( long time )
        {
            fTouched = true;
            counter.increase( time );
        }

        public virtual void decrease( long time )
        {
            fTouched = true;
            counter.decrease( time );
        }

        public virtual ISharedElement getSharedElementInstance()
        {
            return counter.getSharedElementInstance();
        }

        /// <summary>
        /// Only a cleanup without offerBack does anything, and then it resets the counter just as
        /// reset does.
        /// </summary>
        public virtual void cleanup( bool offerBack )
        {

            if( !offerBack )
            {
                this.reset();
            }
        }

        private int sleepCount;
        private const int sizeSleep = 5;
        private static readonly int[] sleepTimes = { 30, 50, 170, 370, 190, 10 };

        public virtual void setShutOff( bool shutOff )
        {
            fShutOff = shutOff;
        }

        public virtual bool isShutOff()
        {
            return fShutOff;
        }

        public class SynchronizedCounter : ISharedElement, IGathererElement
        {
            /// <summary>
            /// fValue is the running total, and fCount counts data points since the last reset or
            /// resetMinMax. fMinimum and fMaximum bound the values seen in that span; the code
            /// treats them as set only while fCount is above zero.
            /// </summary>
            internal long fValue;
            internal long fCount;
            internal long fMinimum;
            internal long fMaximum;
            /// <summary>
            /// Earliest start time seen: it begins at zero, only moves lower, and reset leaves it
            /// as it is.
            /// </summary>
            internal long fStart;
            internal bool shouldBeConsumed;
            /// <summary>
            /// Taken by the methods that change value, count and bounds together; the getters and
            /// the directSet methods do not take it.
            /// </summary>
            internal object monitor = new object();

            public SynchronizedCounter( bool shouldBeConsumedOnRead )
            {
                this.shouldBeConsumed = shouldBeConsumedOnRead;
            }

            /// <summary>
            /// An element with no data points is skipped, so its zero bounds cannot drag this
            /// counter's minimum or maximum toward zero.
            /// </summary>
            public virtual void add( long delta, long count, long otherMinimum,
                    long otherMaximum )
            {
                if( count == 0 )
                {
                    return;
                }
                forceAdd( delta, count, otherMinimum, otherMaximum );
            }

            /// <summary>
            /// While this counter has no points, the other element's bounds are copied as they are;
            /// after that they only widen. Example: value 5, count 2, bounds 3..5 plus value 4,
            /// count 1, bounds 1..4 gives value 9, count 3, bounds 1..5.
            /// </summary>
            public virtual void forceAdd( long delta, long count, long otherMinimum,
                    long otherMaximum )
            {
                lock( monitor )
                {
                    fValue += delta;
                    if( fCount == 0 || otherMinimum < fMinimum )
                    {
                        fMinimum = otherMinimum;
                    }
                    if( fCount == 0 || otherMaximum > fMaximum )
                    {
                        fMaximum = otherMaximum;
                    }
                    fCount += count;
                }
            }

            /// <summary>
            /// Clears value, count and bounds but keeps fStart and the consume flag.
            /// </summary>
            public virtual void reset()
            {
                lock( monitor )
                {
                    fValue = 0;
                    fCount = 0;
                    fMinimum = 0;
                    fMaximum = 0;
                }
            }

            /// <summary>
            /// Keeps the running value and makes it the starting point of the new span, so a
            /// counter not consumed on read reports bounds from where it stood. Example: value 7
            /// leaves min 7, max 7, count 0.
            /// </summary>
            public virtual void resetMinMax()
            {
                lock( monitor )
                {
                    fMinimum = fValue;
                    fMaximum = fValue;
                    fCount = 0;
                }
            }

            /// <summary>
            /// Replaces the value and counts one point; bounds are synced before the count rises,
            /// so the first point after a reset sets both bounds to it.
            /// </summary>
            public virtual void setValue( long value_Renamed )
            {
                lock( monitor )
                {
                    fValue = value_Renamed;
                    syncSinglePointBounds( fValue );
                    fCount++;
                }
            }

            /*
			 * Make it possible for @outboard to update an IntCounterElement without needing
			 * to do any of the normal checks for min and max, min, or even count. These
			 * will be sent separately, so we just need to set the value.
			 */
            protected internal virtual void directSetIntValue( long value_Renamed )
            {
                fValue = value_Renamed;
            }

            /*
			 * Make it possible for @outboard to update an IntCounterElement without needing
			 * to do any of the normal checks for min and max, min, or even count. These
			 * will be sent separately, so we just need to set the value. This is
			 * specifically used for single point update but we want to set the bounds
			 * instead of using the ordinary setValue
			 */
            protected internal virtual void directSetIntMinimum( long minimum )
            {
                fMinimum = minimum;
            }

            /*
			 * Make it possible for @outboard to update an IntCounterElement without needing
			 * to do any of the normal checks for min and max, min, or even count. These
			 * will be sent separately, so we just need to set the value. This is
			 * specifically used for single point update but we want to set the bounds
			 * instead of using the ordinary setValue
			 */
            protected internal virtual void directSetIntMaximum( long maximum )
            {
                fMaximum = maximum;
            }

            public virtual long getValue()
            {
                return fValue;
            }

            public virtual long getMinimum()
            {
                return fMinimum;
            }

            public virtual long getMaximum()
            {
                return fMaximum;
            }

            // Specific Counter methods
            public virtual void subtract( int delta )
            {
                // Subtracts delta as one data point and widens the bounds to the new value; delta
                // is an int here, while add takes a long.
                lock( monitor )
                {
                    fValue -= delta;
                    syncSinglePointBounds( fValue );
                    fCount++;
                }
            }

            public virtual void add( long delta )
            {
                lock( monitor )
                {
                    fValue += delta;
                    syncSinglePointBounds( fValue );
                    fCount++;
                }
            }

            /*
			 * Optimized implementation of add(1).
			 */
            public virtual void increase()
            {
                // Single-step add: the maximum can only change when the value sits at it, so one
                // comparison replaces a full bounds sync. With no points yet, both bounds become
                // the new value. Example after reset (all zero): max 1, min 1, value 1, count 1.
                // From value 4, bounds 2..6, count 3, only value and count change.
                lock( monitor )
                {
                    if( fValue == fMaximum )
                    {
                        fMaximum++;
                        if( fCount == 0 )
                        {
                            fMinimum = fMaximum;
                        }
                    }
                    fValue++;
                    fCount++;
                }
            }

            /*
			 * Optimized implementation of subtract(1).
			 */
            public virtual void decrease()
            {
                // Mirror of increase: only a value at the minimum moves it down. Example: value 3,
                // bounds 3..5, count 2 gives min 2, value 2, count 3, max still 5.
                lock( monitor )
                {
                    if( fValue == fMinimum )
                    {
                        fMinimum--;
                        if( fCount == 0 )
                        {
                            fMaximum = fMinimum;
                        }
                    }
                    fValue--;
                    fCount++;
                }
            }

            /// <summary>
            /// Callers hold the monitor and call this before counting the new point. With no points
            /// yet, the value becomes both bounds; otherwise the bounds only widen to include it.
            /// </summary>
            protected internal virtual void syncSinglePointBounds( long value_Renamed )
            {
                if( fCount > 0 )
                {
                    if( value_Renamed > fMaximum )
                    {
                        fMaximum = value_Renamed;
                    }
                    if( value_Renamed < fMinimum )
                    {
                        fMinimum = value_Renamed;
                    }
                }
                else
                {
                    fMinimum = value_Renamed;
                    fMaximum = value_Renamed;
                }
            }

            /// <summary>
            /// Adds to the count without the monitor and without touching value or bounds.
            /// </summary>
            protected internal void incrementDataPointCountNonSync()
            {
                fCount++;
            }

            protected internal void incrementDataPointCountNonSync( long deltaCount )
            {
                fCount += deltaCount;
            }

            public override string ToString()
            {
                // Formats as value;count;maximum;minimum, with maximum before minimum.
                return fValue.ToString() + ";" + fCount.ToString() + ";" + fMaximum.ToString() + ";" + fMinimum.ToString();
            }

            public virtual long getCount()
            {
                return fCount;
            }

            /// <summary>
            /// Both factory methods return an empty counter with the same consume-on-read setting.
            /// </summary>
            public virtual IGathererElement getInstance()
            {
                return new SynchronizedCounter( shouldBeConsumed );
            }

            public virtual long getStartTimestamp()
            {
                return fStart;
            }

            public virtual void increase( long startTime )
            {
                // Counts one step up, then keeps the earlier of the stored and given start times.
                increase();
                if( startTime < fStart )
                {
                    fStart = startTime;
                }
            }

            public virtual void decrease( long startTime )
            {
                decrease();
                if( startTime < fStart )
                {
                    fStart = startTime;
                }
            }

            /// <summary>
            /// Adds the value as one data point through add.
            /// </summary>
            public virtual void combineValue( long value_Renamed )
            {
                add( value_Renamed );
            }

            public virtual void combineTime( long startTime )
            {
                if( startTime < fStart )
                {
                    fStart = startTime;
                }
            }

            /// <summary>
            /// Folds another element's value, count, bounds and start time into this one. It calls
            /// forceAdd, so unlike add, an element with count zero still sets the bounds when this
            /// counter has no points.
            /// </summary>
            public virtual void merge( IGathererElement other )
            {
                forceAdd( other.getValue(), other.getCount(), other.getMinimum(),
                        other.getMaximum() );
                combineTime( other.getStartTimestamp() );
            }

            public virtual ISharedElement getSharedElementInstance()
            {
                return new SynchronizedCounter( shouldBeConsumed );
            }

            public virtual bool shouldBeConsumendOnRead()
            {
                return shouldBeConsumed;
            }

            /// <summary>
            /// The mark methods do nothing here: markClean and forceDirty are empty and the others
            /// always return false.
            /// </summary>
            public virtual void markClean()
            {
            }

            public virtual bool markDirty()
            {
                return false;
            }

            public virtual bool markRead()
            {
                return false;
            }

            public virtual void forceDirty()
            {
            }

            public virtual bool isRead()
            {
                return false;
            }

            /// <summary>
            /// Only start times are tracked; the end time is always 0, and the two-time overloads
            /// below ignore it.
            /// </summary>
            public virtual long getEndTimestamp()
            {
                return 0;
            }

            public virtual void increase( long endTime, long startTime )
            {
                increase( startTime );
            }

            public virtual void decrease( long endTime, long startTime )
            {
                decrease( startTime );
            }

            public virtual void combineTime( long endTime, long startTime )
            {
                combineTime( startTime );
            }
        }

        public class SynchronizedStateCounter : ISharedElement, IGathererElement
        {
            /// <summary>
            /// State value meaning no data points yet.
            /// </summary>
            private const int kCountZeroState = ( 0 );
            internal long fMinimum;
            internal long fMaximum;
            internal long fStart;
            internal bool shouldBeConsumed;
            /// <summary>
            /// Holds the number of data points as an int and also serves as the empty-or-not state
            /// the bounds logic checks.
            /// </summary>
            private AtomicInteger state;
            private AtomicLong value_Renamed;

            /// <summary>
            /// The constructor calls this first, so both atomics exist before any other member is
            /// used.
            /// </summary>
            private void InitBlock()
            {
                state = new AtomicInteger( kCountZeroState );
                value_Renamed = new AtomicLong( 0 );
            }

            internal object monitor = new object();

            public SynchronizedStateCounter( bool shouldBeConsumedOnRead )
            {
                InitBlock();
                this.shouldBeConsumed = shouldBeConsumedOnRead;
            }

            public virtual void add( long delta, long count, long otherMinimum,
                    long otherMaximum )
            {
                if( count == 0 )
                {
                    return;
                }
                forceAdd( delta, count, otherMinimum, otherMaximum );
            }

            /// <summary>
            /// Same combining rule as SynchronizedCounter.forceAdd, except that the count is
            /// narrowed to int before it is added to the state.
            /// </summary>
            private void forceAdd( long delta, long count, long otherMinimum, long otherMaximum )
            {
                lock( monitor )
                {
                    value_Renamed.addAndGet( delta );
                    if( state.get_Renamed() == kCountZeroState || otherMinimum < fMinimum )
                    {
                        fMinimum = otherMinimum;
                    }
                    if( state.get_Renamed() == kCountZeroState || otherMaximum > fMaximum )
                    {
                        fMaximum = otherMaximum;
                    }
                    state.getAndAdd( (int)count );
                }
            }

            public virtual void reset()
            {
                lock( monitor )
                {
                    value_Renamed.set_Renamed( 0 );
                    state.set_Renamed( kCountZeroState );
                    fMinimum = 0;
                    fMaximum = 0;
                }
            }

            public virtual void resetMinMax()
            {
                lock( monitor )
                {
                    // The current value becomes both bounds and the count returns to zero, as in
                    // the plain counter.
                    long temporaryInternalState = value_Renamed.get_Renamed();
                    fMinimum = temporaryInternalState;
                    fMaximum = temporaryInternalState;
                    state.set_Renamed( kCountZeroState );
                }
            }

            public virtual void setValue( long input )
            {
                lock( monitor )
                {
                    value_Renamed.set_Renamed( input );
                    syncSinglePointBounds( input );
                    state.incrementAndGet();
                }
            }

            /*
			 * Make it possible for @outboard to update an IntCounterElement without needing
			 * to do any of the normal checks for min and max, min, or even count. These
			 * will be sent separately, so we just need to set the value.
			 */
            protected internal virtual void directSetIntValue( long input )
            {
                value_Renamed.set_Renamed( input );
            }

            /*
				 * Make it possible for @outboard to update an IntCounterElement without needing
				 * to do any of the normal checks for min and max, min, or even count. These
				 * will be sent separately, so we just need to set the value. This is
				 * specifically used for single point update but we want to set the bounds
				 * instead of using the ordinary setValue
				 */
            protected internal virtual void directSetIntMinimum( long minimum )
            {
                fMinimum = minimum;
            }

            /*
			 * Make it possible for @outboard to update an IntCounterElement without needing
			 * to do any of the normal checks for min and max, min, or even count. These
			 * will be sent separately, so we just need to set the value. This is
			 * specifically used for single point update but we want to set the bounds
			 * instead of using the ordinary setValue
			 */
            protected internal virtual void directSetIntMaximum( long maximum )
            {
                fMaximum = maximum;
            }

            public virtual long getValue()
            {
                return value_Renamed.get_Renamed();
            }

            public virtual long getMinimum()
            {
                return fMinimum;
            }

            public virtual long getMaximum()
            {
                return fMaximum;
            }

            // Specific Counter methods
            public virtual void subtract( int delta )
            {
                lock( monitor )
                {
                    // addAndGet returns the new value, which the bounds sync then uses.
                    long partialAdd = value_Renamed.addAndGet( -1 * delta );
                    syncSinglePointBounds( partialAdd );
                    state.incrementAndGet();
                }
            }

            public virtual void add( long delta )
            {
                lock( monitor )
                {
                    long partialAdd = value_Renamed.addAndGet( delta );
                    syncSinglePointBounds( partialAdd );
                    state.incrementAndGet();
                }
            }

            /*
			 * Optimized implementation of add(1).
			 */
            public virtual void increase()
            {
                // A data point is claimed atomically first, and the previous state tells whether
                // it is the first point since a reset. The value is also incremented atomically,
                // and only the bound change takes the monitor. Example from an empty counter:
                // state 0 to 1, value 0 to 1, max 0 to 1, min set to 1.
                long pmState = state.getAndIncrement();
                if( pmState == 0 )
                {
                    long pmInputVal = value_Renamed.getAndIncrement();
                    if( pmInputVal == fMaximum )
                    {
                        lock( monitor )
                        {
                            fMaximum++;
                            fMinimum = fMaximum;
                        }
                    }
                }
                else
                {
                    long pmInputVal = value_Renamed.getAndIncrement();
                    if( pmInputVal == fMaximum )
                    {
                        lock( monitor )
                        {
                            fMaximum++;
                        }
                    }
                }
            }

            /*
				 * Optimized implementation of subtract(1).
				 */
            public virtual void decrease()
            {
                // Same shape as increase but moving the minimum down; in the later-point branch
                // the comparison with fMinimum is made inside the monitor.
                long pmState = state.getAndIncrement();
                if( pmState == 0 )
                {
                    long pmInputVal = value_Renamed.getAndDecrement();
                    if( pmInputVal == fMinimum )
                    {
                        lock( monitor )
                        {
                            fMinimum--;
                            fMaximum = fMinimum;
                        }
                    }
                }
                else
                {
                    long pmInputVal = value_Renamed.getAndDecrement();
                    lock( monitor )
                    {
                        if( pmInputVal == fMinimum )
                        {
                            fMinimum--;
                        }
                    }
                }
            }

            protected internal virtual void syncSinglePointBounds( long input )
            {
                // Emptiness is read from the state, so setValue, add and subtract, which count
                // after syncing, see the state from before their own point.
                if( state.get_Renamed() > kCountZeroState )
                {
                    if( input > fMaximum )
                    {
                        fMaximum = input;
                    }
                    if( input < fMinimum )
                    {
                        fMinimum = input;
                    }
                }
                else
                {
                    fMinimum = input;
                    fMaximum = input;
                }
            }

            protected internal void incrementDataPointCountNonSync()
            {
                state.incrementAndGet();
            }

            protected internal void incrementDataPointCountNonSync( int deltaCount )
            {
                state.getAndAdd( deltaCount );
            }

            public override string ToString()
            {
                // Concatenates the string forms of the two atomics with maximum and minimum, in
                // the same field order as the plain counter.
                return value_Renamed + ";" + state + ";" + fMaximum.ToString() + ";" + fMinimum.ToString();
            }

            public virtual long getCount()
            {
                return state.get_Renamed();
            }

            public virtual IGathererElement getInstance()
            {
                // Returns a plain SynchronizedCounter, while getSharedElementInstance returns a
                // SynchronizedStateCounter; both keep the consume flag.
                return new SynchronizedCounter( shouldBeConsumed );
            }

            public virtual long getStartTimestamp()
            {
                return fStart;
            }

            public virtual void increase( long startTime )
            {
                increase();
                if( startTime < fStart )
                {
                    fStart = startTime;
                }
            }

            public virtual void decrease( long startTime )
            {
                decrease();
                if( startTime < fStart )
                {
                    fStart = startTime;
                }
            }

            public virtual void combineValue( long value_Renamed )
            {
                add( value_Renamed );
            }

            public virtual void combineTime( long startTime )
            {
                if( startTime < fStart )
                {
                    fStart = startTime;
                }
            }

            public virtual void merge( IGathererElement other )
            {
                // Folds another element's value, count, bounds and start time into this one
                // through forceAdd, so an element with count zero is not skipped.
                forceAdd( other.getValue(), other.getCount(), other.getMinimum(),
                        other.getMaximum() );
                combineTime( other.getStartTimestamp() );
            }

            public virtual ISharedElement getSharedElementInstance()
            {
                return new SynchronizedStateCounter( shouldBeConsumed );
            }

            public virtual bool shouldBeConsumendOnRead()
            {
                return shouldBeConsumed;
            }

            public virtual void markClean()
            {
            }

            public virtual bool markDirty()
            {
                return false;
            }

            public virtual bool markRead()
            {
                return false;
            }

            public virtual void forceDirty()
            {
            }

            public virtual bool isRead()
            {
                return false;
            }

            public virtual long getEndTimestamp()
            {
                return 0;
            }

            public virtual void increase( long endTime, long startTime )
            {
                increase( startTime );
            }

            public virtual void decrease( long endTime, long startTime )
            {
                decrease( startTime );
            }

            public virtual void combineTime( long endTime, long startTime )
            {
                combineTime( startTime );
            }
        }
    }
}
