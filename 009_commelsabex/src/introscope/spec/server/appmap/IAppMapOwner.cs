/*
 * App map owner with a name and id, plus null and delayed instance flags.
 */
namespace com.melsabex.introscope.spec.server.appmap
{
	public interface IAppMapOwner
	{
		string getName();
		long getId();
		bool isNullInstance();
		bool isDelayedInstance();
	}
}
