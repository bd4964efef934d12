namespace com.melsabex.introscope.spec.server.appmap
{
	/// <summary>
	/// A property of an application map edge.
	/// </summary>
	public interface IAppMapEdgeProperty : IAppMapProperty
	{
	}
}
