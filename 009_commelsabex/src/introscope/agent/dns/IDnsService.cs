using System.Net;

namespace com.melsabex.introscope.agent.dns
{
    /// <summary>
    /// Resolution backed by a cache that runs on its own thread, which must be started before the
    /// cache is used.
    /// </summary>
    public interface IDnsService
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

		/// <summary> Start the caching service thread.
		/// This is a blocking call. The caching service is started
		/// in a separate thread.
		/// </summary>
		void start();

		/// <summary> Stop the caching service thread.
		/// Once the caching service is stopped, it cannot be restarted.
		/// </summary>
		void stop();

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
