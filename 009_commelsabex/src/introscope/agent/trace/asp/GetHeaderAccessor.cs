/*
 * Reads one request header by name, both as a watched-parameter accessor and, through the
 * subclass, as a user-ID source returning that same header value.
 */
using System;
using com.melsabex.util.feedback;

namespace com.melsabex.introscope.agent.trace.asp
{
	
	public class GetHeaderAccessor : AParameterAccessor
	{
		
		private readonly System.String fHeaderName;
		
		/// <summary>
		/// The base receives the name with a prefix, so key "X-User" gives
		/// "httprequest.header.X-User".
		/// </summary>
		public GetHeaderAccessor(System.String key)
			: base("httprequest.header." + key)
		{
			fHeaderName = key;
		}
		
		/// <summary>
		/// Returns null when the context has no request.
		/// </summary>
		public override System.String IParameterAccessor_accessParameter(IHttpContextWrapper context)
		{
			IHttpRequestWrapper request = context.Request;
			if (request != null)
			{
				return request.Headers.Get(fHeaderName);
			}
			return null;
		}
	}
	
	public class GetHeaderUserIDAccessor : GetHeaderAccessor, IUserIDAccessor
	{
		public GetHeaderUserIDAccessor(System.String key) : base(key)
		{
		}
		public System.String IUserIDAccessor_accessUserID(IHttpContextWrapper context)
		{
			return IParameterAccessor_accessParameter(context);
		}
	}
}
