namespace com.melsabex.rave.agent.task
{
	
	/// <summary> This is the RaveAgentTask interface</summary>
	public interface IRaveTask
	{
		/// <summary> Prepare the data source for running</summary>
		void  init();
		
		/// <summary> Method collect</summary>
		void  collect();
		
		/// <summary> Method stop</summary>
		void  stop();
		
		/// <summary> Method getTaskName</summary>
		System.String getTaskName();
	}
}
