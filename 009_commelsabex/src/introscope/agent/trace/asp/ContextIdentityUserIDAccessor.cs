/*
 * Supplies the user ID from the name of the context user's identity, or null when the user or its
 * identity is absent.
 */
using System;
using com.melsabex.util.feedback;

namespace com.melsabex.introscope.agent.trace.asp
{
	
	public class ContextIdentityUserIDAccessor : IUserIDAccessor
	{
		public System.String IUserIDAccessor_accessUserID(IHttpContextWrapper context)
		{
			IHttpPrincipalWrapper user = context.User;
			if (user != null)
			{
				IHttpIdentityWrapper identity = user.Identity;
				if (identity != null)
				{
					return identity.Name;
				}
			}
			return null;
		}
	}
}
