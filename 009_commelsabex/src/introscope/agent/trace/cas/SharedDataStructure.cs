/*
 * Shares a single ISharedElement between threads through an atomic slot, and a caller gets
 * exclusive use by taking the element out. get_Renamed swaps the slot to null and retries every
 * millisecond until an element appears. So every taker must offer the element back, or all other
 * callers wait forever. update and read both take, work and offer back. read returns a new
 * instance merged from the current element, then clears the kept element, fully or only its min
 * and max, before returning it.
 */
using System;
using System.Threading;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.dotnetglue.java.lang;

namespace com.melsabex.introscope.agent.trace.cas
{
	
	public class SharedDataStructure:IRepository
	{
		/// <summary>
		/// Holds null exactly while some thread has the element checked out.
		/// </summary>
		private AtomicReference sharedValue = new AtomicReference();
		/// <summary>
		/// The initial element, also used as a factory for the fresh instances that reset installs.
		/// </summary>
		private ISharedElement kInstance;
		private volatile bool fShutOff;
		
		public SharedDataStructure(ISharedElement instance)
		{
			kInstance = instance;
			sharedValue.set_Renamed(kInstance);
		}
		
		public virtual void  offer(ISharedElement offered)
		{
			sharedValue.set_Renamed(offered);
		}
			
		public override String ToString()
		{
			return ThreadGlue.currentThread().getName() + " value = " + sharedValue.get_Renamed();
		}
	
		public virtual ISharedElement get_Renamed()
		{
			while (true)
			{
				// The atomic swap ensures that only one thread holds the element at a time.
				ISharedElement result = (ISharedElement) sharedValue.getAndSet(null);
				if (result != null)
				{
					return result;
				}
				else
				{
					try
					{
						ThreadGlue.sleep(1);
					}
					catch (ThreadInterruptedException ie)
					{
                        SupportClass.WriteStackTrace(ie, Console.Error);
					}
				}
			}
	
		}
	
		public virtual void  reset()
		{
			sharedValue.set_Renamed(kInstance.getSharedElementInstance());
		}
	
		public virtual ISharedElement read()
		{
			ISharedElement current = get_Renamed();
			// The snapshot is a new instance merged from current, so current can be cleared and
			// reused while the caller keeps the copy.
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
			offer(current);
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
			return new SharedDataStructure(instance);
		}
		
		public virtual void update(IUpdater updater, long value_Renamed, long startTime, int hashcode)
		{
			ISharedElement current = get_Renamed();
			updater.update((IGathererElement) current, value_Renamed, startTime);
			offer(current);
		}
		
		public virtual bool hasNotChanged()
		{
			return false;
		}
		
		public virtual bool shouldBeHarvested()
		{
			return true;
		}
		
		public virtual void  update(IUpdater updater, long value_Renamed, long startTime, long endTime)
		{
			update(updater, value_Renamed, startTime, 0);
		}
		
		public virtual ISharedElement read(IRepositorySustainabilityCallback callback)
		{
			return read();
		}
		
		/// <summary>
		/// With offerBack false, reset installs a fresh instance, so whatever was accumulated is
		/// discarded.
		/// </summary>
		public virtual void cleanup(bool offerBack)
		{
			if (offerBack == false)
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
