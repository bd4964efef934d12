namespace com.melsabex.rave.agent.ds
{
	
	using Event = com.melsabex.rave.spec.IContentChangeEvent;
	
	/// <summary>
	/// AgentContentChangeEvent Interface
	/// </summary>
	public interface IAgentContentChangeEvent
	{
		
		/*
	*  returns EM event
	*/
		Event getContentChangeEvent();
		
		/*
	* returns the key of the event
	*/
		System.Object getKey();
		
		/*
	* returns the content which is encapsulated in the value
	*/
		System.Object getValue();
	}
}
