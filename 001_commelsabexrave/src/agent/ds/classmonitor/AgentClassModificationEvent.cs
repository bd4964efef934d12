/*
 * Reports a changed class: its spec, its cache entry and a modification event built from detection
 * time and new content go to the base.
 */
using com.melsabex.rave.spec.ds.classmonitor;


namespace com.melsabex.rave.agent.ds.classmonitor
{
	internal class AgentClassModificationEvent:AAgentBasicEvent
	{
		
		internal AgentClassModificationEvent(long detectionTime, ClassSpec cSpec, ClassContent classContent, ClassCacheEntry cacheEntry):base(cSpec, cacheEntry, com.melsabex.rave.spec.AContentChangeEvent.getModificationChangeEvent(detectionTime, classContent))
		{
		}
	}
}
