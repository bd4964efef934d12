using System;

namespace com.melsabex.introscope.spec.server.appmap
{
    /// <summary> Constants for the network vertex
    /// that tells users what the interfaces the machine has.
    ///
    /// </summary>
    /// <version>  1.0
    /// </version>

    public class KAppMapNetInterfaceConstants
    {

        /// <summary>  This is the Environment vertex name</summary>
        public const System.String kEnvironmentApplication = "<ENVIRONMENT_IDENTIFIERS_OWNER>";

        /// <summary>  This is the beginning part of the Environment Data Vertex
        /// The head would denote that this vertex is the begin vertex (from vertex in the edge)
        /// </summary>
        public const System.String kEnvironmentVertexHead = "ENVIRONMENT_IDENTIFIERS" + "_HEAD";

        /// <summary>  This is the end part of the Environment Data Vertex
        /// A tail vertex means it is the end vertex (to vertex in the edge)
        /// </summary>
        public const System.String kEnvironmentVertexTail = "ENVIRONMENT_IDENTIFIERS" + "_TAIL";

        /// <summary>  This type is used to make the canonical name</summary>
        public const System.String kNullAppMapType = "Null";

        /// <summary>  This denotes the mac address of the machine.  In the case
        /// where there is more than one NIC card, there would be that many
        /// mac addresses in one vertex.
        /// </summary>
        public const System.String kMacAddress = "MacAddress";

        /// <summary>  Host Name is machine name </summary>
        public const System.String kHostName = "HostName";

        /// <summary>  This is the Domain name this machine is part of.</summary>
        public const System.String kDomain = "DomainName";

        /// <summary>  This denotes the IPv4 address of the machine</summary>
        public const System.String kIPV4Address = "IPv4";

        /// <summary>  This denotes the IPv6 address of the machine</summary>
        public const System.String kIPV6Address = "IPv6";

        /// <summary>
        /// The private constructor blocks instances; only the const keys are meant to be used.
        /// </summary>
        private KAppMapNetInterfaceConstants()
        {
        }
    }
}
