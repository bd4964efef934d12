using com.melsabex.EDU.oswego.cs.dl.util.concurrent;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.feedback;

namespace com.melsabex.util.adt
{
	
	/// <summary> A ConcurrentHashMap that creates a thread local map to manage thread local objects.
	/// The local object maps will be flushed based on size or age. The shared map is
	/// not flushed; values put into a local map are only added to the shared map
	/// when thread locals are consolidated.
	/// 
	/// </summary>
	public class ConcurrentThreadLocalHashMap:ConcurrentHashMap
	{
		public IModuleFeedbackChannel getFeedback()
		{
			return fFeedback;
		}

		public void  setFeedback(IModuleFeedbackChannel feedback)
		{
			this.fFeedback = feedback;
		}

		internal bool fUseThreadLocal;
		internal bool fConsolidateThreadLocals;
		protected internal IModuleFeedbackChannel fFeedback;
		/// <summary>
		/// The three thread-local slots belong to each instance, so every instance of this
		/// map keeps its own local map on the same thread.
		/// </summary>
		private readonly ThreadLocalGlue fLocalMap = new ThreadLocalGlue();
		private readonly ThreadLocalGlue fCreationDate = new ThreadLocalGlue();
		private readonly ThreadLocalGlue fShouldFlush = new ThreadLocalGlue();
		internal int fThreadLocalSize;
		internal float fLoadFactor;
		
		private const long serialVersionUID = 1L;
		
		/// <summary>
		/// The numberOfThreads argument is accepted but not stored or passed on; only initialSize
		/// and loadFactor reach the shared map.
		/// </summary>
		public ConcurrentThreadLocalHashMap(IModuleFeedbackChannel feedback, bool useThreadLocal, bool consolidateThreadLocals, int initialSize, int threadLocalSize, float loadFactor, int numberOfThreads):base(initialSize, loadFactor)
		{
			fFeedback = feedback;
			fUseThreadLocal = useThreadLocal;
			fConsolidateThreadLocals = consolidateThreadLocals;
			fThreadLocalSize = threadLocalSize;
			fLoadFactor = loadFactor;
		}
		/// <summary>
		/// Passes 750 shared slots, 75 local slots and a 0.75 load factor, so the numberOfThreads
		/// given here has no effect.
		/// </summary>
		public ConcurrentThreadLocalHashMap(IModuleFeedbackChannel feedback, bool useThreadLocal, bool consolidateThreadLocals, int numberOfThreads):this(feedback, useThreadLocal, consolidateThreadLocals, 750, 75, 0.75f, 8)
		{
		}
		public ConcurrentThreadLocalHashMap(IModuleFeedbackChannel feedback, bool useThreadLocal, bool consolidateThreadLocals):this(feedback, useThreadLocal, consolidateThreadLocals, 8)
		{
		}
		/// <summary>
		/// Without thread locals, every put and get goes straight to the shared map.
		/// </summary>
		public ConcurrentThreadLocalHashMap(IModuleFeedbackChannel feedback):this(feedback, false, false, 8)
		{
		}
				 
		public virtual int getLocalMapSize()
		{
            return getLocalMap().size();
		}
		
		//return whether a flush was just performed or not
		public virtual bool checkFlushThreadLocal(int maxValues, long maxTime)
		{
			// Flushes when the local map holds more than maxValues entries or is older than
			// maxTime millis. With no local map the creation time is long.MaxValue, so only the
			// size test can trigger.
			if ((getLocalMapSize() > maxValues) || (SystemGlue.currentTimeMillis() - maxTime > getLocalMapCreationTime()))
			{
				// This only marks the local map; the next getLocalMap call on this thread replaces
				// it.
				fShouldFlush.setValue(new BooleanGlue(true));
				return true;
			}
			else
			{
				return false;
			}
		}
		
		/// <summary> return the creation date of the local map (a value in millisecs),
		/// or long.MaxValue if it doesn't exist
		/// </summary>
		protected internal virtual long getLocalMapCreationTime()
		{
			LongGlue l = (LongGlue) fCreationDate.getValue();
			if (l != null)
			{
				return l.longValue();
			}
			return long.MaxValue;
		}
		
		protected internal virtual BooleanGlue getShouldFlushLocalMap()
		{
			// This may return null before any local map exists on this thread, so callers must not
			// dereference it unguarded.
			return (BooleanGlue) fShouldFlush.getValue();
		}
		
		protected internal virtual void  setShouldFlushLocalMap()
		{
			fShouldFlush.setValue(new BooleanGlue(true));
		}

        public override object put(object key, object value_Renamed)
        {
            onPut();
            if (!fUseThreadLocal)
            {
                // A null value removes the key instead of storing a null.
                if (value_Renamed == null)
                {
                    return remove(key);
                }
                return base.put(key, value_Renamed);
            }
            // The value is written to the local map first. The previous value comes from there,
            // and from the shared map only if the local map had none.
            object result = getLocalMap().put(key, value_Renamed);
            if (result == null)
            {
                result = base.get_Renamed(key);
            }
            if (fConsolidateThreadLocals)
            {
                // With consolidation on, every put is also written through to the shared map at
                // once.
                enqueueAdd(key, value_Renamed);
            }
            return result;
        }
		
		protected internal virtual void onPut()
		{
			
		}

        public override object get_Renamed(object key)
        {
            onGet();
            if (!fUseThreadLocal)
            {
                return base.get_Renamed(key);
            }
            else
            {
                var value = getLocalMap().getValue(key);
                if (value != null)
                {
                    return value;
                }
                else
                {
                    // Without consolidation, each thread sees only its own local entries. A local
                    // miss returns null even if the shared map holds the key.
                    if (fConsolidateThreadLocals)
                    {
                        return base.get_Renamed(key);
                    }
                    else
                    {
                        return value;
                    }
                }
            }
        }
		
		protected internal virtual void onGet()
		{
			
		}
		
		protected internal void  enqueueAdd(object key, object value_Renamed)
		{
			if (value_Renamed == null)
			{
				remove(key);
			}
			else
			{
				base.put(key, value_Renamed);
			}
		}
		
		private MapGlue getLocalMap()
		{
			var map = (MapGlue)fLocalMap.getValue();
			
			// A flagged or missing local map is replaced by an empty one, dropping its entries on
			// this thread.
			if (map == null || getShouldFlushLocalMap().booleanValue())
			{
				map = createLocalmap();
			}
			return map;
		}
		
		private MapGlue createLocalmap()
		{
			// Resetting the creation date and flush flag together restarts the age check from the
			// current time.
			MapGlue map = new HashMapGlue(fThreadLocalSize, fLoadFactor);
			fLocalMap.setValue(map);
			fCreationDate.setValue(new LongGlue(SystemGlue.currentTimeMillis()));
			fShouldFlush.setValue(new BooleanGlue(false));
			return map;
		}
	}
}
