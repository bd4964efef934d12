using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.introscope.agent.trace.asp
{
	/// <summary>  parameter accessor implementation to access the http servlet session attributes
	/// 
	/// </summary>
	public class SessionGetAttributeAccessor:AParameterAccessor
	{

		private readonly System.String fName;

		/// <summary>
		/// Accessor name is "httpsession.attribute." plus the key.
		/// </summary>
		public SessionGetAttributeAccessor(System.String key):base($"httpsession.attribute.{key}")
		{
			fName = key;
		}

		/// <summary>  returns the httpsession.attribute value 
		/// *
		/// </summary>
		/// <param name="context">the context object that has the HTTPRequest. Its value is supposed to be non null</param>
		///  
		public override System.String IParameterAccessor_accessParameter(IHttpContextWrapper context)
		{
            IHttpSessionWrapper session = context.Session;
			// No session, such as a request without session state, returns null.
			return session?.Get(fName);
		}
	}
}
