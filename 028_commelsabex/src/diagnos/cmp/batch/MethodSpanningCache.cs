/*
 * Caches, per class name, which tracers match a class and which tracer groups skip it, so answers
 * computed once can be read back on later lookups of the same class. A caller gets a line from
 * getCacheLine, queries it, then passes it to commitCacheLine. A miss yields a builder that
 * computes answers live and records them as bits. Committing turns those bits into a finished
 * line, which is stored in an LRU map. Finished lines answer from their bits alone, and their bit
 * arrays are pooled in a static list shared by all caches, so classes with identical patterns
 * share one array.
 */
namespace com.melsabex.diagnos.cmp.batch
{
	using System.Collections;
	using com.melsabex.dotnetglue.java.lang;
	using com.melsabex.dotnetglue.java.util;
	using com.melsabex.diagnos.cmp.directives;
	using com.melsabex.diagnos.cmp.directives.apply;
	using com.melsabex.diagnos.cmp.log;
	using com.melsabex.diagnos.cmp.tracer;
	using com.melsabex.util.adt;
	using com.melsabex.util.classfile;

	using com.melsabex.wilyassert;

	public class MethodSpanningCache : IFlushable
	{
	  /// <summary>
	  /// Line used on a cache miss: each query is computed live and a true result is set as a bit
	  /// at the tracer's index, so any index that was never queried stays false after commit.
	  /// </summary>
	  private class CacheLineBuilder : IMethodSpanningCacheLine
	  {
		private void cleanupBits()
		{
		  fTracerGroupSkips = null;
		  fTracerMatches = null;
		}
		public CacheLineBuilder(ICompilerLog log, IModeledClass targetClass, int tracerCount)
		{
		  fLog = log;
		  fModeledClass = targetClass;
		  fMap = new HashMapGlue();
		  fTracerGroupSkips = new BitArray(tracerCount);
		  fTracerMatches = new BitArray(tracerCount);
		}
		public virtual bool doesTracerMatchClass(MethodTracer tracer, int tracerIndex)
		{
		  Assertion.melsabexAssert(false);
		  Assertion.melsabexAssert(false);
		  // Only matches are recorded; a non-match leaves the bit false, the same value a finished
		  // line returns for an index that was never asked.
		  bool matches = tracer.getClassMatcher().IClassMatcher_matches(fModeledClass);
		  if (matches)
		  {
			fTracerMatches.Set(tracerIndex, true);
		  }
		  return matches;
		}
		public virtual bool shouldSkipClassForTracerGroup(TracerGroup group, MethodSettingsApplier applier, int tracerIndex)
		{
		  Assertion.melsabexAssert(false);
		  Assertion.melsabexAssert(false);
		  // Skip decisions are memoized per tracer group in fMap, so several tracers of one group
		  // ask the applier only once; only the constants kTrue and kFalse are stored, and the
		  // result below is found by testing against kTrue.
		  BooleanGlue shouldSkip = (BooleanGlue) fMap.getValue(group);
		  if (shouldSkip == null)
		  {
			bool doSkip = applier.shouldSkipClassForTracerGroup(group);
			if (doSkip)
			{
			  shouldSkip = BooleanGlue.kTrue;
			}
			else
			{
			  shouldSkip = BooleanGlue.kFalse;
			}
			fMap.put(group, shouldSkip);
		  }
		  bool result = shouldSkip == BooleanGlue.kTrue;
		  if (result)
		  {
			// The bit is set per tracer index rather than per group, because finished lines look
			// up by index only; for example, tracers 2 and 5 of one skipped group both get their
			// bits set.
			fTracerGroupSkips.Set(tracerIndex, true);
		  }
		  return result;
		}
		public virtual bool needsCommit()
		{
		  return !fCommitted;
		}
		public virtual IMethodSpanningCacheLine commit()
		{
		  // A builder commits only once; a second commit throws.
		  if (!needsCommit())
		  {
			throw new System.SystemException();
		  }
		  MethodSpanningCache.FinishedCacheLine cacheLine = new MethodSpanningCache.FinishedCacheLine(fTracerGroupSkips, fTracerMatches, fLog);
		  // The bit arrays are dropped once handed to the finished line, so after commit only the
		  // returned line should be queried.
		  cleanupBits();
		  fCommitted = true;
		  return cacheLine;
		}
		private ICompilerLog fLog;
		private IModeledClass fModeledClass;
		private BitArray fTracerGroupSkips;
		private BitArray fTracerMatches;
		private HashMapGlue fMap;
		private bool fCommitted = false;
	  }
	  /// <summary>
	  /// Frozen line stored in the cache; its answers cannot change after it is built.
	  /// </summary>
	  private class FinishedCacheLine : IMethodSpanningCacheLine
	  {
		/// <summary>
		/// Pool of distinct bit arrays shared by every finished line in the process and guarded by
		/// locking on the list itself; entries are only ever added, and neither flush nor
		/// invalidate clears it.
		/// </summary>
		private static ArrayListGlue fBitSetCache = new ArrayListGlue();
		private static int kHitCount;
		private static int kMissCount;
		private ICompilerLog fLog;
		private BitArray fTracerGroupSkips;
		private BitArray fTracerMatches;
		public FinishedCacheLine(BitArray tracerGroupSkips, BitArray tracerMatches, ICompilerLog log)
		{
		  Assertion.melsabexAssert(false);
		  Assertion.melsabexAssert(false);
		  fLog = log;
		  fTracerGroupSkips = retrieveCachedCopyIfExists(tracerGroupSkips);
		  fTracerMatches = retrieveCachedCopyIfExists(tracerMatches);
		}
		/// <summary>
		/// Interns a bit array: a linear scan under the lock returns the first pooled array with
		/// equal bits, or else adds this array and returns it. For example, two classes whose match
		/// bits are both {false, true, false} end up holding the same array object, so pooled
		/// arrays must never be modified.
		/// </summary>
		internal virtual BitArray retrieveCachedCopyIfExists(BitArray bits)
		{
		  lock (fBitSetCache)
		  {
		  for (int i = 0; i < ((AbstractCollectionGlue) fBitSetCache).size(); i++)
		  {
			BitArray cachedCopy = (BitArray) ((AbstractListGlue) fBitSetCache).getValue(i);
			if (Helper.BitSetEquals(bits, cachedCopy))
			{
			  return cachedCopy;
			}
		  }
		  ((AbstractCollectionGlue) fBitSetCache).add(bits);
		  return bits;
		  }
		}
		/// <summary>
		/// Answers from the stored bit only; the tracer, group and applier arguments are ignored.
		/// </summary>
		public virtual bool doesTracerMatchClass(MethodTracer t, int tracerIndex)
		{
		  return fTracerMatches.Get(tracerIndex);
		}
		public virtual bool shouldSkipClassForTracerGroup(TracerGroup group, MethodSettingsApplier applier, int tracerIndex)
		{
		  return fTracerGroupSkips.Get(tracerIndex);
		}
		/// <summary>
		/// A finished line never needs a commit, and its commit returns the same line, so
		/// commitCacheLine stores nothing for a line that came from the cache.
		/// </summary>
		public virtual bool needsCommit()
		{
		  return false;
		}
		public virtual IMethodSpanningCacheLine commit()
		{
		  return this;
		}
	  }
	  private ICompilerLog fLog;
	  /// <summary>
	  /// Map from class name to line; only finished lines are put in, while a builder lives with
	  /// the caller until it is committed.
	  /// </summary>
	  private ConcurrentHighPerformanceLRUHashMap fCache;
	  /// <summary>
	  /// Lookup counters, incremented for each hit or miss in getCacheLine.
	  /// </summary>
	  private long fHit = 0, fMiss = 0;

	  public MethodSpanningCache(ICompilerLog log, int size)
	  {
		fLog = log;
		fCache = new ConcurrentHighPerformanceLRUHashMap(size);
	  }
	  /// <summary>
	  /// Clears all lines and logs how many were removed.
	  /// </summary>
	  public virtual void IFlushable_flush()
	  {
		int size = fCache.size();
		fCache.clear();
		fLog.ICompilerLog_logMessage("Method spanning cache was flushed:::" + (size.ToString()) + " elements removed");
	  }
	  /// <summary>
	  /// A miss returns a new builder sized for tracerCount but does not store it, so later lookups
	  /// hit only after commitCacheLine. tracerCount is used only on a miss, so a hit returns a
	  /// line sized by the count given when it was built.
	  /// </summary>
	  public virtual IMethodSpanningCacheLine getCacheLine(IModeledClass modeledClass, int tracerCount)
	  {
		IClassName className = modeledClass.getClassName();
		IMethodSpanningCacheLine line = (IMethodSpanningCacheLine) fCache.getValue(className);
		if (line == null)
		{
		  fMiss++;
		  line = new MethodSpanningCache.CacheLineBuilder(fLog, modeledClass, tracerCount);
		}
		else
		{
		  fHit++;
		}
		return line;
	  }
	  /// <summary>
	  /// Stores only lines that still need a commit, under the class's name, which is the same key
	  /// getCacheLine looks up.
	  /// </summary>
	  public virtual void commitCacheLine(IModeledClass modeledClass, IMethodSpanningCacheLine cacheLine)
	  {
		if (cacheLine.needsCommit())
		{
		  IMethodSpanningCacheLine finishedCacheLine = cacheLine.commit();
		  fCache.put(modeledClass.getClassName(), finishedCacheLine);
		}
	  }
	  /// <summary>
	  /// Clears every line like IFlushable_flush, but writes nothing to the log.
	  /// </summary>
	  public virtual void invalidateMethodSpanningCache()
	  {
		fCache.clear();
	  }
	}
}
