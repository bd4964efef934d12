/*
 * Implementers, such as AAppMapOwner, report the IAppMapPermission attached to them.
 */
namespace com.melsabex.introscope.spec.server.appmap
{
	public interface IPermissable
	{
		IAppMapPermission getPermission();
	}
}
