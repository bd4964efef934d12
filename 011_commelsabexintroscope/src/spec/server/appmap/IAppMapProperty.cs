using com.melsabex.dotnetglue.java.io;

namespace com.melsabex.introscope.spec.server.appmap
{
	/// <summary>
	/// A named property of an application map element, used as the key of its property map; properties compare by class and name.
	/// </summary>
	public interface IAppMapProperty : ExternalizableGlue, SerializableGlue
	{
	}
}
