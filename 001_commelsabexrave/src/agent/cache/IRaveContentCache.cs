namespace com.melsabex.rave.agent.cache
{
	using SetGlue = com.melsabex.dotnetglue.java.util.SetGlue;
	using CollectionGlue = com.melsabex.dotnetglue.java.util.CollectionGlue;
	
	/// <summary>
	/// </summary>
	public interface IRaveContentCache
	{
		
		/* (non-Javadoc)
	* @see com.melsabex.rave.agent.cache.IRaveContentCache#get(java.lang.Object)
	*/
		object get_Renamed(System.Object key);
		
		/* (non-Javadoc)
	* @see com.melsabex.rave.agent.cache.IRaveContentCache#keySet()
	*/
		SetGlue keySet();
		
		/* (non-Javadoc)
	* @see com.melsabex.rave.agent.cache.IRaveContentCache#values()
	*/
		CollectionGlue values();
	}
}
