/*
 * Takes the user ID from the user-info part of the request URL, returning null when the request or
 * its URL is missing.
 */
namespace com.melsabex.introscope.agent.trace.asp
{
	public class UrlUserInfoUserIDAccessor:IUserIDAccessor
	{
	    public string IUserIDAccessor_accessUserID(IHttpContextWrapper context)
		{
		    IHttpRequestWrapper request = context.Request;
			if (request != null)
			{
				System.Uri url = request.Url;
				if (url != null)
				{
					return url.UserInfo;
				}
			}
			return null;
		}
	}
}
