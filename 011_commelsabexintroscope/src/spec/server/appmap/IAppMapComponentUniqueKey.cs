namespace com.melsabex.introscope.spec.server.appmap
{
	/// <summary>
	/// What identifies an application map vertex or edge: equal keys (Equals and GetHashCode) mean the same component.
	/// </summary>
	public interface IAppMapComponentUniqueKey
	{
	}
}
