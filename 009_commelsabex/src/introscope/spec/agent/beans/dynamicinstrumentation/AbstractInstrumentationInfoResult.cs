/*
 * Holds a map whose values are collections of instrumentation entries, on top of a
 * DynamicInstrumentationResult status. The map is created empty on first access, so
 * getIntrumentationInfo and clearIntrumentationInfo never leave it null. getInstrumentationInfos
 * flattens every value collection into one new list.
 */
namespace com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation
{
	public abstract class AbstractInstrumentationInfoResult:DynamicInstrumentationResult
	{
		/// <summary>
		/// May be null until the getter, the clear method or the setter assigns it.
		/// </summary>
		protected internal com.melsabex.dotnetglue.java.util.MapGlue instrumentationInfo;


		public AbstractInstrumentationInfoResult(int status):base(status)
		{
		}
		public AbstractInstrumentationInfoResult():base()
		{
		}
		public AbstractInstrumentationInfoResult(DynamicInstrumentationResult result):base(result)
		{
		}
		
		
		/// <summary>
		/// Each map value must be a CollectionGlue, or the cast inside the loop fails. The list
		/// follows the map's iteration order, which a hash map does not fix. An empty or never-set
		/// map gives an empty list.
		/// </summary>
		public virtual com.melsabex.dotnetglue.java.util.ListGlue getInstrumentationInfos()
		{
			com.melsabex.dotnetglue.java.util.ListGlue infoList = new com.melsabex.dotnetglue.java.util.ArrayListGlue();
			com.melsabex.dotnetglue.java.util.IteratorGlue infoIter = getIntrumentationInfo().values().iterator();
			while (infoIter.hasNext())
			{
				((com.melsabex.dotnetglue.java.util.CollectionGlue) infoList).addAll((com.melsabex.dotnetglue.java.util.CollectionGlue) infoIter.next());
			}
			
			return infoList;
		}
		
		/// <summary>
		/// Stores the given map itself. clearIntrumentationInfo later empties that same object,
		/// which the caller can still see.
		/// </summary>
		protected internal virtual void  setInstrumentationInfo(com.melsabex.dotnetglue.java.util.MapGlue instrumentationInfoInput)
		{
			this.instrumentationInfo = instrumentationInfoInput;
		}
		
		public virtual com.melsabex.dotnetglue.java.util.MapGlue getIntrumentationInfo()
		{
			if (instrumentationInfo == null)
			{
				instrumentationInfo = new com.melsabex.dotnetglue.java.util.HashMapGlue();
			}
			return instrumentationInfo;
		}
		
		/// <summary>
		/// Creating the map before clearing it lets callers call this at any time, without a null
		/// check.
		/// </summary>
		public virtual void  clearIntrumentationInfo()
		{
			if (this.instrumentationInfo == null)
			{
				instrumentationInfo = new com.melsabex.dotnetglue.java.util.HashMapGlue();
			}
			instrumentationInfo.clear();
		}
	}
}
