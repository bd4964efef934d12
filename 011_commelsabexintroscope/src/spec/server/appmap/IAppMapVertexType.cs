namespace com.melsabex.introscope.spec.server.appmap
{
	/// <summary>
	/// The kind of component an application map vertex stands for.
	/// </summary>
	public interface IAppMapVertexType : IAppMapProperty
	{
	}
}
