/*
 * Returns the session attribute named by the key as the user ID, using the inherited session
 * attribute lookup unchanged.
 */
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.introscope.agent.trace.asp
{

	public class SessionGetAttributeUserIdAccessor:SessionGetAttributeAccessor, IUserIDAccessor
	{
		public SessionGetAttributeUserIdAccessor(System.String key):base(key)
		{
		}

		public System.String IUserIDAccessor_accessUserID(IHttpContextWrapper context)
		{
			return IParameterAccessor_accessParameter(context);
		}
	}
}
