namespace com.melsabex.introscope.spec.server.appmap
{
	/// <summary>
	/// The kind of owner (application, business transaction...) an application map edge belongs to.
	/// </summary>
	public interface IAppMapEdgeOwnerType : IAppMapProperty
	{
	}
}
