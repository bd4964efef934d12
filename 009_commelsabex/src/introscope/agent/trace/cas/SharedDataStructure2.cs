/*
 * Shares an ISharedElement through an atomic slot, but callers never wait. get_Renamed hands out a
 * new instance when the slot is empty, and offer queues any element that cannot go back into an
 * empty slot. read takes the slot element, spinning until one is present, and snapshots and clears
 * it. It then puts the element back, merging anything offered in the meantime, and finally merges
 * every queued element into the snapshot. fTouched records activity since the last read for
 * hasNotChanged and shouldBeHarvested.
 */
using System;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.dotnetglue.java.lang;

namespace com.melsabex.introscope.agent.trace.cas
{
	public class SharedDataStructure2:IInstanceFactoryRepository
	{
		
		private AtomicReference sharedValue = new AtomicReference();
		private ConcurrentLinkedQueue concurrentElement = new ConcurrentLinkedQueue();
		/// <summary>
		/// Set by offer, get and reset, and cleared only inside read, so it means the structure was
		/// used since the last read.
		/// </summary>
		private volatile bool fTouched = false;
		private ISharedElement kInstancer;
		private volatile bool fShutOff;
		
		public SharedDataStructure2(ISharedElement instance)
		{
			kInstancer = instance;
			reset();
		}
		
		public virtual void  offer(ISharedElement offered)
		{
			fTouched = true;
			// Fills the slot only when it is empty. When the slot is taken, the element is queued
			// so its data waits for the next read instead of overwriting the resident element.
			if (!sharedValue.compareAndSet(null, offered))
			{
				concurrentElement.offer(offered);
			}
		}
			
		public override String ToString()
		{
			return ThreadGlue.currentThread().getName() + " value = " + sharedValue.get_Renamed();
		}
	
		public virtual ISharedElement get_Renamed()
		{
			fTouched = true;
			ISharedElement result = (ISharedElement) sharedValue.getAndSet(null);
			if (result != null)
			{
				return result;
			}
			else
			{
				return kInstancer.getSharedElementInstance();
			}
	
		}
	
		public virtual void  reset()
		{
			fTouched = true;
			sharedValue.set_Renamed(kInstancer.getSharedElementInstance());
		}
	
		public virtual ISharedElement read()
		{
			ISharedElement current = null;
			do 
			{
				// Busy-spins without sleeping until an element is back in the slot.
				current = (ISharedElement) sharedValue.getAndSet(null);
			}
			while (current == null);
			// Cleared before the element is restored, so offers made during this read set it again
			// and are reported on the next check.
			fTouched = false;
			ISharedElement old = current.getSharedElementInstance(); // recreate
			old.merge(current);
	
			if (current.shouldBeConsumendOnRead())
			{
				current.reset();
			}
			else
			{
				current.resetMinMax();
			}
			// Any element that lands in the slot during the read is pulled out and merged into
			// current, and the put-back is retried until the slot is empty.
			while (!sharedValue.compareAndSet(null, current))
			{
				ISharedElement offeredMeanwhile = (ISharedElement) sharedValue.getAndSet(null);
				if (offeredMeanwhile != null)
				{
					current.merge(offeredMeanwhile);
				}
			}
			while (true)
			{
				// Queued elements go into the returned snapshot, not the resident element, so
				// their data is harvested in this read.
				ISharedElement temp = (ISharedElement) concurrentElement.poll();
				if (temp == null)
				{
					break;
				}
				old.merge(temp);
			}
			return old;
		}
		
		public virtual ISharedElement read(ISharedElement result)
		{
			ISharedElement intermediateResult = read();
			result.merge(intermediateResult);
			return result;
		}
		
		public virtual IRepository getInstance(ISharedElement instance)
		{
			return new SharedDataStructure2(instance);
		}
		
		public virtual void update(IUpdater updater, long value_Renamed, long startTime, int hashcode)
		{
			ISharedElement current = get_Renamed();
			updater.update((IGathererElement) current, value_Renamed, startTime);
			offer(current);
		}
		
		public virtual bool hasNotChanged()
		{
			return !fTouched;
		}
		
		public virtual bool shouldBeHarvested()
		{
			// For example, a consume-on-read instancer that was untouched since the last read
			// returns false, while a non-consuming one always returns true.
			return !kInstancer.shouldBeConsumendOnRead() || fTouched;
		}
		
		public virtual void  update(IUpdater updater, long value_Renamed, long startTime, long endTime)
		{
			update(updater, value_Renamed, startTime, 0);
		}
		
		public virtual ISharedElement read(IRepositorySustainabilityCallback callback)
		{
			return read();
		}
		
		public virtual ISharedElement getSharedElementInstance()
		{
			return kInstancer.getSharedElementInstance();
		}
		
		public virtual void cleanup(bool offerBack)
		{
			if (offerBack == true)
			{
				// With offerBack true, the accumulated data is read out and the snapshot is
				// offered back, landing in the slot or, if the slot is occupied, in the queue.
				offer(read());
			}
			else
			{
				reset();
			}
		}
		
		public virtual void  setShutOff(bool shutOff)
		{
			this.fShutOff = shutOff;
		}
		
		public virtual bool isShutOff()
		{
			return fShutOff;
		}
		
	}
}
