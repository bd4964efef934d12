/*
 * Translates between IP addresses and host names through CoreCompat.GetHostEntry, and shortens
 * host names to their first label. Each lookup catches every exception and answers with a
 * fallback: the string reverse lookup returns its input, while the IPAddress reverse lookup and
 * the forward lookup return null.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;

namespace com.melsabex.introscope.agent.dns
{
	public class DnsQueryProviderDefault : IDnsRawService
	{

		/*
		@see com.melsabex.introscope.agent.dns.IDnsRawService#getDnsHostNameByIPAddr(java.lang.String)
		*/
		public virtual string getDnsHostNameByIPAddr(String ipAddress)
		{
			// Both a null entry and any exception give back the address text unchanged.
			try
			{
				System.Net.IPHostEntry ipHostEntry = com.melsabex.dotnetglue.CoreCompat.GetHostEntry(ipAddress);

				if (ipHostEntry != null)
				{
					return ipHostEntry.HostName;
				}

				return ipAddress;
			}
			catch (System.Exception )
			{
				return ipAddress;
			}
		}

		/*
		@see com.melsabex.introscope.agent.dns.IDnsRawService#getDnsHostNameByIPAddr(java.net.InetAddress)
		*/
		public virtual string getDnsHostNameByIPAddr(IPAddress inetAddress)
		{
			try
			{
				if (inetAddress != null)
				{
					return com.melsabex.dotnetglue.CoreCompat.GetHostEntry(inetAddress.ToString()).HostName;
				}

				return null;
			}
			catch (System.Exception )
			{
				return null;
			}
		}

		/*
		@see com.melsabex.introscope.agent.dns.IDnsRawService#getIPAddressByDnsHostName(java.lang.String)
		*/
		public virtual System.Net.IPAddress getIPAddressByDnsHostName(String dnsHostName)
		{
			try
			{
				// The first listed address is taken; an empty list throws and, like any lookup
				// failure, ends as null.
				return com.melsabex.dotnetglue.CoreCompat.GetHostEntry(dnsHostName).AddressList[0];
			}
			catch (System.Exception )
			{
				return null;
			}
		}

		public static String TrimDomain(String inDnsName)	{
			int dotIndex = inDnsName.IndexOf('.');
			String trimmedRecord = inDnsName;

			// A dot at index 0, or no dot at all (-1), leaves the name as given;
			// "host.example.com" gives "host".
			if (dotIndex > 0)
			{
				trimmedRecord = inDnsName.Substring(0, dotIndex);

				Regex r = new Regex("^(?:(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\\.){3}(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$");
				if(r.IsMatch(inDnsName))
					return inDnsName;

				return trimmedRecord;
			}
			return inDnsName;
		}



        /// <inheritdoc />
        public string trimDomain(string fqdn) {
            return TrimDomain(fqdn);
        }
    }
}
