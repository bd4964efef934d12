namespace com.melsabex.introscope.agent.api
{
	/// <summary> Base type of the exceptions raised by data recorders and their factory.
	/// </summary>
	public abstract class DataRecorderException : System.Exception
	{
		internal DataRecorderException(System.String msg):base(msg) { }
	}
}
