/*
 * A permission exposes itself only as a string, through getAsString.
 */
using System;
namespace com.melsabex.introscope.spec.server.appmap
{
	public interface IAppMapPermission
	{
		String getAsString();
	}
}
