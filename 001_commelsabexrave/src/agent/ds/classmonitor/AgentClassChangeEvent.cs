/*
 * Static factories choose the event type for a class change and return it through
 * IAgentContentChangeEvent. Addition and modification events carry the class content and its cache
 * entry. A deletion event takes only the data source instance and no content.
 */
using com.melsabex.rave.spec;
using com.melsabex.rave.spec.ds.classmonitor;


namespace com.melsabex.rave.agent.ds.classmonitor
{
	public class AgentClassChangeEvent
	{

        public static IAgentContentChangeEvent getAdditionChangeEvent(long detectionTime, ClassSpec cSpec, ClassContent classContent, ClassCacheEntry cacheEntry)
        {
            return new AgentClassAdditionEvent(detectionTime, cSpec, classContent, cacheEntry);
        }


        public static IAgentContentChangeEvent getModificationChangeEvent(long detectionTime, ClassSpec cSpec, ClassContent classContent, ClassCacheEntry cacheEntry)
        {
            return new AgentClassModificationEvent(detectionTime, cSpec, classContent, cacheEntry);
        }
		
		public static IAgentContentChangeEvent getDeletionChangeEvent(long detectionTime, ClassSpec cSpec, IDataSourceInstance dsInstance)
		{
            return new AgentClassDeletionEvent(detectionTime, cSpec, dsInstance);
		}
	}
}
