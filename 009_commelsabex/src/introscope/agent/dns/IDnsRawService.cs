using System.Net;

namespace com.melsabex.introscope.agent.dns
{
    /// <summary>
    /// Name resolution without caching; unresolvable input gives an empty string or null rather
    /// than an exception.
    /// </summary>
    public interface IDnsRawService
	{
		/// <summary> Get fully qualified domain name of an host by its ip address.
		/// Oly host in the same domain as the client will be resolved
		/// unless explicitly specified.
		/// </summary>
		/// <param name="ipAddress">String representation of an IPv4 or IPv6 address.
		/// </param>
		/// <returns> FQDN of the host or Pattern.EMPTY_STRING if not resolvable
		/// </returns>
		string getDnsHostNameByIPAddr(string ipAddress);

		/// <summary> Get fully qualified domain name of an host by its ip address.
		/// Oly host in the same domain as the client will be resolved.
		/// </summary>
		/// <param name="ipAddress">Representation of an IPv4 or IPv6 address.
		/// </param>
		/// <returns> FQDN of the host or Pattern.EMPTY_STRING if not resolvable
		/// </returns>
		string getDnsHostNameByIPAddr(IPAddress ipAddress);

		/// <summary> Get ip address by FQDN.
		/// </summary>
		/// <param name="dnsHostName">FQDN of the host to resolve
		/// </param>
		/// <returns> The ip address or null if not resolvable
		/// </returns>
		IPAddress getIPAddressByDnsHostName(string dnsHostName);

		/// <summary> Truncate a hostname.
		/// Returns the first part of a fully qualified domain name,
		/// trimming all the domain parts of a FQDN unless the name is an
		/// IP address.
		/// </summary>
		/// <param name="fqdn"> fully qualified domain name
		/// </param>
		/// <returns> hostname or input value if it is an IPv4 or IPv6 address
		/// </returns>
		string trimDomain(string fqdn);
	}
}
