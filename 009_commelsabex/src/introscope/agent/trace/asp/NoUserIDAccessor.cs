/*
 * User-ID accessor whose result is always null, so no User ID is recorded.
 */
using System;
using com.melsabex.util.feedback;

namespace com.melsabex.introscope.agent.trace.asp
{
	
	public class NoUserIDAccessor : IUserIDAccessor
	{
		public System.String IUserIDAccessor_accessUserID(IHttpContextWrapper context)
		{
			return null;
		}
	}
}
