/*
 * HashMapGlue keyed by parameter type, so it keeps at most one parameter per type, since a put
 * with an equal key replaces the earlier value; get_Renamed casts the stored value to
 * BizParameter.
 */
using MapGlue = com.melsabex.dotnetglue.java.util.MapGlue;
using HashMapGlue = com.melsabex.dotnetglue.java.util.HashMapGlue;
using CaseSensitiveMap = com.melsabex.introscope.agent.bizdef.adt.CaseSensitiveMap;

namespace com.melsabex.introscope.agent.bizdef.parameters
{
	public class BizParameterSet : HashMapGlue
	{
		public BizParameterSet() : base()
		{
		}

		public void  put(IBizParameterType type, IBizParameter parameter)
		{
			base.put(type, parameter);
		}
		
		public BizParameter get_Renamed(IBizParameterType type)
		{
			return (BizParameter) base.getValue(type);
		}
		
		public int size()
		{
			return base.size();
		}
	}
}
