namespace com.melsabex.introscope.agent.api
{
	/// <summary> Indicates that the value provided to a data recorder was not permitted on the
	/// metric Introscope.  
	/// </summary>
	/// <seealso cref="DataRecorderFactory">
	/// </seealso>
	public sealed class IllegalValueException : DataRecorderException
	{
		private const long serialVersionUID = 4863013622833259962L;
		
		internal IllegalValueException(System.String msg):base(msg) { }
	}
}
