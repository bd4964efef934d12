namespace com.melsabex.introscope.spec.server.appmap
{
	public class KAppMapNetInterfaceConstants
	{
		///
		/// <summary> * APPLICATION_DESCRIPTOR name for grouping these App Maps in * the AppMap Manager 
		/// </summary>
		public const string kEnvironmentApplication = "<ENVIRONMENT_IDENTIFIERS_OWNER>";
		///
		/// <summary> * VERTEX_DESCRIPTOR for a node to the left of all other nodes. * Match between this and tail indicates an error. 
		/// </summary>
		public const string kEnvironmentVertexHead = "ENVIRONMENT_IDENTIFIERS_HEAD";
		///
		/// <summary> * VERTEX_DESCRIPTOR for a node to the right of all other nodes. * Match between this and the head indicates an error. 
		/// </summary>
		public const string kEnvironmentVertexTail = "ENVIRONMENT_IDENTIFIERS_TAIL";
		///
		/// <summary> * A type business to map to nodes representing a bogus AppMap 
		/// </summary>
		public const string kNullAppMapType = "Null";
		///
		/// <summary> * Used to generate an event for a MAC address 
		/// </summary>
		public const string kMacAddress = "MacAddress";
		///
		/// <summary> * Used to generate an event for the host name 
		/// </summary>
		public const string kHostName = "HostName";
		///
		/// <summary> * Used to generate an event for the domain name 
		/// </summary>
		public const string kDomain = "DomainName";
		///
		/// <summary> * Used to generate an event for the IPv4 Address 
		/// </summary>
		public const string kIPV4Address = "IPv4";
		///
		/// <summary> * Used to generate an event for the IPv6 Address 
		/// </summary>
		public const string kIPV6Address = "IPv6";

		/// <summary>
		/// Private constructor so the class is never instantiated. It only holds constants.
		/// </summary>
		private KAppMapNetInterfaceConstants()
		{
		}
	}
}
