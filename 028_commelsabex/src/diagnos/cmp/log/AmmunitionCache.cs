namespace com.melsabex.diagnos.cmp.log
{
	using com.melsabex.util.adt;

	/// <summary>
	/// Least-recently-used cache of the per-module ammunition (the references a compiled method
	/// needs into the agent assembly), keyed by module id, so that each module builds them once.
	/// </summary>
	public class AmmunitionCache
	{
		private ICompilerLog fLog;
		private ConcurrentHighPerformanceLRUHashMap fCache;

		public AmmunitionCache(ICompilerLog log, int size)
		{
			fLog = log;
			fCache = new ConcurrentHighPerformanceLRUHashMap(size);
		}

		/// <returns>the ammunition stored for the module, or null when there is none</returns>
		public virtual object getAmmunition(object moduleID)
		{
			return fCache.getValue(moduleID);
		}

		public virtual void putAmmunition(object moduleID, object ammunition)
		{
			fCache.put(moduleID, ammunition);
		}
	}
}
