/*
 * Declares one reader that returns a user ID string from an IHttpContextWrapper.
 */
namespace com.melsabex.introscope.agent.trace.asp
{
    interface IUserIDAccessor
	{
        string IUserIDAccessor_accessUserID(IHttpContextWrapper context);
	}
}
