/*
 * Holds a list of flushable items and flushes each one, in the order it was added, whenever the
 * timestamped runnable is executed. Adding, removing and flushing all take the same private lock,
 * so the list can change between runs.
 */
using com.melsabex.util.heartbeat;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.util.adt{
	public class PeriodicFlushBehavior : ITimestampedRunnable
	{
		private ArrayListGlue fFlushables = new ArrayListGlue();
		private object fLock = new object();
		public PeriodicFlushBehavior(IFlushable[] items){
			for (int i = 0; i < items.Length; ++i)
				fFlushables.add(items[i]);
		}
		virtual public void  ITimestampedRunnable_execute(long nowInMillis)
		{
			lock(fLock)
			{
				for (int i = 0 ; i < fFlushables.size() ; ++i)
					((IFlushable) fFlushables.getValue(i)).IFlushable_flush();
			}
		}
		public virtual  void  add(IFlushable item)
		{
			lock(fLock)
			{
				fFlushables.add(item);
			}
		}
		public virtual  void  remove(IFlushable item){
			lock(fLock)
			{
				fFlushables.remove(item);
			}
		}
	}
}
