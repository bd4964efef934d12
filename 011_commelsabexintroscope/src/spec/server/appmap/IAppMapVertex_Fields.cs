/*
 * String constants naming AppMap vertex types, from the no-info and null cases to kinds such as
 * Servlet, EJB, Database and Socket.
 */
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.introscope.spec.server.appmap
{
	public struct IAppMapVertex_Fields
	{
		/// <summary>
		/// Same text as NoInfoAppMapVertexType.ToString() in AbstractAppMapElement.
		/// </summary>
		public readonly static string kNoInfoVertexType = "NO INFO VERTEX TYPE";
		public readonly static string kNullAppMapType = "Null";
		public readonly static string kExternalAppMapType = "External";
		public readonly static string kJmsServerAppMapType = "JMSServer";
		public readonly static string kWebServiceAppMapType = "WebService";
		public readonly static string kSocketAppMapType = "Socket";
		public readonly static string kDatabaseSocketAppMapType = "DatabaseSocket";
		public readonly static string kDatabaseAppMapType = "Database";
		public readonly static string kEJBAppMapType = "EJB";
		public readonly static string kEJBClientAppMapType = "EJB-CLIENT";
		public readonly static string kServletAppMapType = "Servlet";
		public readonly static string kGenericFrontendAppMapType = "GenericFrontend";
		public readonly static string kGenericBackendAppMapType = "GenericBackend";
	}
}
