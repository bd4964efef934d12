/*
 * Reports a newly seen class: its spec, its cache entry and an addition event built from detection
 * time and content go to the base.
 */
using com.melsabex.rave.spec.ds.classmonitor;


namespace com.melsabex.rave.agent.ds.classmonitor
{
	internal class AgentClassAdditionEvent:AAgentBasicEvent
	{
		
		internal AgentClassAdditionEvent(long detectionTime, ClassSpec cSpec, ClassContent classContent, ClassCacheEntry cacheEntry):base(cSpec, cacheEntry, com.melsabex.rave.spec.AContentChangeEvent.getAdditionChangeEvent(detectionTime, classContent))
		{
		}
	}
}
