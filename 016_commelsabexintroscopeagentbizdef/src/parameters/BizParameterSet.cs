using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.bizdef.types;




namespace com.melsabex.introscope.agent.bizdef.parameters
{
	// A IBizParameterSet is a set of IBizParameters that can be accessed
	// by parameter type.  There is an attempt to incorporate the names
	// of request, cookie, session, and post parameters in a type to allow
	// for faster lookup by type and name.
	// This interface provides services for storing and retrieving
	// parameters by type.
	public class BizParameterSet: HashMapGlue
	{
		
		public BizParameterSet()
		{
		}

        public void put(IBizParameterType type, IBizParameter parameter)
        {
            base.put(type, parameter);
        }
		
		public BizParameter get_Renamed(IBizParameterType type)
		{
			// The cast expects a stored BizParameter; an absent type gives null.
			return (BizParameter) base.getValue(type);
		}
		
		public int size()
		{
			return base.size();
		}
	}
}
