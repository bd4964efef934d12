using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.introscope.agent.trace.asp
{

	/// <summary>  parameter accessor implementation to access the http servlet request parameters
	/// 
	/// </summary>
	public class RequestGetParameterAccessor:AParameterAccessor
	{

		private readonly System.String fParameterName;

		public RequestGetParameterAccessor(System.String key):base($"httprequest.parameter.{key}")
		{
			fParameterName = key;
		}

		/// <summary>  returns the httprequest.parameter value 
		/// *
		/// </summary>
		/// <param name="context">the context object that has the HTTPRequest. Its value is supposed to be non null</param>
		///  
		public override System.String IParameterAccessor_accessParameter(IHttpContextWrapper context)
		{
			IHttpRequestWrapper request = context.Request;

			System.String val = null;
			// A missing request yields null instead of an exception.
			if (request != null)
			{
				val = request.Params.Get(fParameterName);
			}

			return val;
		}
	}
}
