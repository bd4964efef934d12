using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.introscope.agent.trace.asp
{

	/// <summary>  parameter accessor implementation to access the http servlet request attributes
	/// 
	/// </summary>
	public class RequestGetAttributeAccessor:AParameterAccessor
	{

		/// <summary>
		/// The constructor key is both the lookup name and part of the accessor name, such as
		/// "httprequest.attribute.key".
		/// </summary>
		private readonly System.String fAttributeName;

		public RequestGetAttributeAccessor(System.String key):base($"httprequest.attribute.{key}")
		{
			fAttributeName = key;
		}

		/// <summary>  returns the httprequest.attribute value 
		/// *
		/// </summary>
		/// <param name="context">the context object that has the HTTPRequest. Its value is supposed to be non null</param>
		///  
		public override System.String IParameterAccessor_accessParameter(IHttpContextWrapper context)
		{
		    IHttpRequestWrapper request = context.Request;

			// Reads Params, so a value of this name from query string, form, cookie or server
			// variables can answer; null when there is no request.
			return request?.Params.Get(fAttributeName);
		}
	}
}
