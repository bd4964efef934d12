/*
 * Reports a removed class by building a deletion change event from the detection time, the data
 * source instance, the spec's full name and the ClassContent type.
 */
using com.melsabex.rave.spec;
using com.melsabex.rave.spec.ds.classmonitor;


namespace com.melsabex.rave.agent.ds.classmonitor
{
	public class AgentClassDeletionEvent:AAgentBasicDeletionEvent
	{
		
		internal AgentClassDeletionEvent(long detectionTime, ClassSpec cSpec, IDataSourceInstance dsInstance):base(cSpec, com.melsabex.rave.spec.AContentChangeEvent.getDeletionChangeEvent(detectionTime, dsInstance, cSpec.getFullName(), null, typeof(ClassContent)))
		{
		}
	}
}
