namespace com.melsabex.introscope.spec.server.appmap
{
	/// <summary>
	/// The level of detail at which an application map vertex shows its component.
	/// </summary>
	public interface IAppMapVertexAbstractionLevel : IAppMapProperty
	{
	}
}
