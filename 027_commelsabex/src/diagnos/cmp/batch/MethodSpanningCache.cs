/*
 * Caches, per class name, which method tracers match a class and which tracer groups say to skip
 * it, so that later passes over the same class can read bits instead of running the matchers
 * again. On a miss, getCacheLine returns a fresh builder, which computes each answer live and
 * records it by tracer index. commitCacheLine then turns the builder into a finished line and
 * stores it under the class name. Finished lines share equal bit arrays through one static list,
 * and flushing or invalidating clears only the per-class map.
 */
namespace com.melsabex.diagnos.cmp.batch
{
    using System.Collections;
    using com.melsabex.diagnos.cmp.log;
    using com.melsabex.dotnetglue;
    using com.melsabex.dotnetglue.java.lang;
    using com.melsabex.dotnetglue.java.util;
    using com.melsabex.util.adt;
    using com.melsabex.util.classfile;
    using IClassName = com.melsabex.util.classfile.IClassName;
    using com.melsabex.diagnos.cmp.directives;
    using com.melsabex.diagnos.cmp.directives.apply;
    using com.melsabex.wilyassert;
    using Helper = com.melsabex.dotnetglue.java.util.Helper;
    using com.melsabex.diagnos.cmp.tracer;
	
	public class MethodSpanningCache : IFlushable
	{
		public MethodSpanningCache(ICompilerLog log, int size)
		{
			fLog = log;
            fCache = new ConcurrentHighPerformanceLRUHashMap(size);
		}
		
		public virtual void  IFlushable_flush()
		{
			// The count is read before clear so that the log line can report how many lines were
			// dropped.
			int size = fCache.size();
			fCache.clear();
			fLog.ICompilerLog_logMessage("Method spanning cache was flushed:::" + size + " elements removed");
		}
		
		/// <summary>
		/// A miss stores nothing: the builder enters the map only when it is passed to
		/// commitCacheLine, so a second lookup before that commit misses again. tracerCount sizes
		/// the builder's bit arrays, and every tracerIndex passed later must be below it.
		/// </summary>
		public virtual IMethodSpanningCacheLine getCacheLine(IModeledClass modeledClass, int tracerCount)
		{
			IClassName className = modeledClass.getClassName();
			IMethodSpanningCacheLine cacheLine = (IMethodSpanningCacheLine)fCache.getValue(className);
			if (cacheLine == null)
			{
				++fMiss;
			    cacheLine = new CacheLineBuilder(fLog, modeledClass, tracerCount);
			}
			else
			{
				++fHit;
			}
			return cacheLine;
		}
		
		public virtual void  commitCacheLine(IModeledClass modeledClass, IMethodSpanningCacheLine cacheLine)
		{
			// A finished line from a hit reports false here, so committing it again leaves the map
			// entry as it is.
			if (cacheLine.needsCommit())
			{
				IMethodSpanningCacheLine finishedCacheLine = cacheLine.commit();
				fCache.put(modeledClass.getClassName(), finishedCacheLine);
			}
		}

        /// <summary>
        /// Unlike IFlushable_flush, this clears the map without logging.
        /// </summary>
        public virtual void invalidateMethodSpanningCache() {
            fCache.clear();
        }
		
		private ICompilerLog fLog;
        private ConcurrentHighPerformanceLRUHashMap fCache;
		
		
		private long fHit;
		private long fMiss;
		
		
		/// <summary>
		/// Records answers for one class on a miss. A bit is set only when a query returns true, so
		/// indexes that were never queried or were answered false stay false. Query it only before
		/// commit, because commit releases both bit arrays.
		/// </summary>
		private class CacheLineBuilder:IMethodSpanningCacheLine
		{
			private ICompilerLog fLog;
			private IModeledClass fModeledClass;
			private BitArray fTracerGroupSkips;
			private BitArray fTracerMatches;
			/// <summary>
			/// Stores the applier's decision for each tracer group, so each group is asked once per
			/// class. The values are the shared BooleanGlue.kTrue or kFalse instances.
			/// </summary>
			private HashMapGlue fMap;
			private bool fCommitted;
			
			public CacheLineBuilder(ICompilerLog log, IModeledClass targetClass, int tracerCount)
			{
				fLog = log;
                fModeledClass = targetClass;
                fMap = new HashMapGlue();
                fTracerGroupSkips = new BitArray(tracerCount);
                fTracerMatches = new BitArray(tracerCount);
			}
			
			private void  cleanupBits()
			{
				fTracerGroupSkips = null;
				fTracerMatches = null;
			}
			
			public virtual bool doesTracerMatchClass(MethodTracer tracer, int tracerIndex)
			{
				Assertion.melsabexAssert(fModeledClass != null);
				Assertion.melsabexAssert(tracer != null);
				
				bool result = tracer.getClassMatcher().IClassMatcher_matches(fModeledClass);
				
				if (result)
				{
					fTracerMatches.Set(tracerIndex, result);
				}
				
				return result;
			}

            public virtual bool shouldSkipClassForTracerGroup(TracerGroup group, MethodSettingsApplier applier, int tracerIndex)
			{
				Assertion.melsabexAssert(group != null);
                Assertion.melsabexAssert(applier != null);

                BooleanGlue cachedResult = (BooleanGlue)fMap.getValue(group);
                // Example: tracers 0 and 2 are both in group G. The call for index 0 asks the
                // applier and stores kTrue, the call for index 2 reuses that value, and bits 0 and
                // 2 both end up set.
                if (cachedResult == null)
                {
                    bool computedResult = applier.shouldSkipClassForTracerGroup(group);
                    cachedResult = computedResult ? BooleanGlue.kTrue : BooleanGlue.kFalse;
                    fMap.put(group, cachedResult);
                }
                // A reference comparison is enough because only the two shared instances are ever
                // put in fMap.
                var result = (cachedResult == BooleanGlue.kTrue);

                if (result)
                {
                    fTracerGroupSkips.Set(tracerIndex, result);
                }

                return result;
            }
			
			public virtual bool needsCommit()
			{
				return !fCommitted;
			}
			
			public virtual IMethodSpanningCacheLine commit()
			{
				if (!needsCommit())
				{
					throw new System.SystemException();
				}
				
				// The bit arrays pass to the finished line and are dropped here; a second commit
				// throws SystemException.
				FinishedCacheLine cacheLine = new FinishedCacheLine(fTracerGroupSkips, fTracerMatches, fLog);
				cleanupBits();
				
				fCommitted = true;
				
				return cacheLine;
		    }
		}
		
		
		/// <summary>
		/// Both queries ignore the tracer, group and applier arguments and read only the recorded
		/// bit, so an index must name the same tracer it named when the line was built.
		/// </summary>
		private class FinishedCacheLine:IMethodSpanningCacheLine
		{
			private ICompilerLog fLog;
			/// <summary>
			/// Static, so one instance of each distinct bit pattern is shared by the finished lines
			/// of every class.
			/// </summary>
			private static readonly ArrayListGlue fBitSetCache = new ArrayListGlue();
			
			private static int kHitCount = 0;
			private static int kMissCount = 0;
			
			private BitArray fTracerGroupSkips;
			private BitArray fTracerMatches;
			
			
			public FinishedCacheLine(BitArray tracerGroupSkips, BitArray tracerMatches, ICompilerLog log)
			{
				Assertion.melsabexAssert(tracerGroupSkips != null);
                Assertion.melsabexAssert(tracerMatches != null);
                fLog = log;
				
				fTracerGroupSkips = retrieveCachedCopyIfExists(tracerGroupSkips);
				fTracerMatches = retrieveCachedCopyIfExists(tracerMatches);
				
				tracerGroupSkips = null;
				tracerMatches = null;
			}
			
			/// <summary>
			/// Searches in order and returns the first equal entry. If none is equal, the passed
			/// array itself is added and returned, and it becomes the shared instance.
			/// </summary>
			internal virtual BitArray retrieveCachedCopyIfExists(BitArray bits)
			{
                for (int i = 0; i < fBitSetCache.size(); ++i)
                {
                    BitArray otherBits = (BitArray)fBitSetCache.getValue(i);
                    if (Helper.BitSetEquals(bits, otherBits))
                    {
                        return otherBits;
                    }
                }

                fBitSetCache.add(bits);
                
				return bits;
			}
			
			public virtual bool doesTracerMatchClass(MethodTracer t, int tracerIndex)
			{
				return fTracerMatches.Get(tracerIndex);
			}
			
			public virtual bool shouldSkipClassForTracerGroup(TracerGroup group, MethodSettingsApplier applier, int tracerIndex)
			{
				return fTracerGroupSkips.Get(tracerIndex);
			}
			
			public virtual bool needsCommit()
			{
				return false;
			}
			
			public virtual IMethodSpanningCacheLine commit()
			{
				return this;
			}
		}
	}
}
