namespace com.melsabex.rave.agent.task
{
	/// <summary>Handle of a task scheduled by RaveAgent.addRaveTask; given back to rmRaveTask
	/// to stop the task.</summary>
	public interface ITaskId
	{
	}
}
