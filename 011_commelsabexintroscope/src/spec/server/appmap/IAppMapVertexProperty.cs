namespace com.melsabex.introscope.spec.server.appmap
{
	/// <summary>
	/// A property of an application map vertex.
	/// </summary>
	public interface IAppMapVertexProperty : IAppMapProperty
	{
	}
}
