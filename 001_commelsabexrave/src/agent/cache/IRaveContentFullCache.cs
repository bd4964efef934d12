namespace com.melsabex.rave.agent.cache
{
	/// <summary>
	/// </summary>
	public interface IRaveContentFullCache:IRaveContentCache
	{
		
		/* (non-Javadoc)
	* @see com.melsabex.rave.agent.cache.IRaveContentCache#put(java.lang.Object, java.lang.Object)
	*/
		void  set_Renamed(System.Object key, System.Object value_Renamed);

        /// <summary>
        /// The writable extension of the read-only cache view.
        /// </summary>
        void remove(object key);
		
		/* (non-Javadoc)
	* @see com.melsabex.rave.agent.cache.IRaveContentFullCache#clear()
	*/
		void  clear();
		
		/* (non-Javadoc)
	* @see com.melsabex.rave.agent.cache.IRaveContentCache#dirty()
	*/
		bool dirty();
	}
}
