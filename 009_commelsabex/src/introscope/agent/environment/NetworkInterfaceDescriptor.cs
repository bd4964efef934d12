using System;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;

namespace com.melsabex.introscope.agent.environment
{
	/// <summary>
	/// One IP address of one network interface, with what the agent reports of it: names, MAC
	/// address, the kind of address, and a weight that ranks how well the address identifies the
	/// host (a routable address outranks a private one, which outranks link-local and loopback).
	/// </summary>
	public class NetworkInterfaceDescriptor
	{
		public const string kIPv4Family = "IPv4";
		public const string kIPv6Family = "IPv6";

		/// <summary>Weights, highest first.</summary>
		public const int kWeightGlobal = 4;
		public const int kWeightPrivate = 3;
		public const int kWeightTunnel = 2;
		public const int kWeightLinkLocal = 1;
		public const int kWeightLoopback = 0;

		private string fName;
		private string fDisplayName;
		private int fIndex;
		private IPAddress fAddress;
		private string fMacAddress;
		private string fHostName;
		private string fDomainName;
		private bool fPrivate;
		private bool fDefault;

		public NetworkInterfaceDescriptor(string name, string displayName, int index, IPAddress address, UnsignedByteArray macAddress, string hostName, string domainName, bool isPrivate, bool isDefault)
		{
			fName = name;
			fDisplayName = displayName;
			fIndex = index;
			fAddress = address;
			// MAC bytes as "00-1A-2B-3C-4D-5E"; an interface without one reports an empty string.
			fMacAddress = (macAddress == null || macAddress.length() == 0) ? "" : macAddress.format(1, 2, "-", false, true);
			fHostName = hostName;
			fDomainName = domainName;
			fPrivate = isPrivate;
			fDefault = isDefault;
		}

		public virtual string getName()
		{
			return fName;
		}

		/// <summary>The name without any " {GUID}"-like decoration some platforms add.</summary>
		public virtual string getShortName()
		{
			if (fName == null)
			{
				return null;
			}
			int brace = fName.IndexOf('{');
			return brace > 0 ? fName.Substring(0, brace).Trim() : fName;
		}

		public virtual string getDisplayName()
		{
			return fDisplayName;
		}

		public virtual int getIndex()
		{
			return fIndex;
		}

		public virtual IPAddress getIpAddress()
		{
			return fAddress;
		}

		public virtual string getIpAddressFamily()
		{
			return fAddress.AddressFamily == AddressFamily.InterNetworkV6 ? kIPv6Family : kIPv4Family;
		}

		public virtual string getIpAddressAsString()
		{
			return fAddress.ToString();
		}

		public virtual string getMacAddress()
		{
			return fMacAddress;
		}

		public virtual string getHostName()
		{
			return fHostName;
		}

		public virtual string getDomainName()
		{
			return fDomainName;
		}

		/// <summary>The address the host name resolves to first.</summary>
		public virtual bool isDefaultIPAddress()
		{
			return fDefault;
		}

		/// <summary>The unspecified ("any local") address.</summary>
		public virtual bool isLocalAddress()
		{
			return fAddress.Equals(IPAddress.Any) || fAddress.Equals(IPAddress.IPv6Any);
		}

		/// <summary>Inside one of the configured private sub networks.</summary>
		public virtual bool isPrivateAddress()
		{
			return fPrivate;
		}

		/// <summary>An IPv6 transition address (Teredo or 6to4).</summary>
		public virtual bool isIPv6Tunnel()
		{
			if (fAddress.AddressFamily != AddressFamily.InterNetworkV6)
			{
				return false;
			}
			byte[] b = fAddress.GetAddressBytes();
			return fAddress.IsIPv6Teredo || (b[0] == 0x20 && b[1] == 0x02);
		}

		/// <summary>169.254.0.0/16 or fe80::/10.</summary>
		public virtual bool isLinkLocalAddress()
		{
			if (fAddress.AddressFamily == AddressFamily.InterNetworkV6)
			{
				return fAddress.IsIPv6LinkLocal;
			}
			byte[] b = fAddress.GetAddressBytes();
			return b[0] == 169 && b[1] == 254;
		}

		/// <summary>fec0::/10 for IPv6; for IPv4 the RFC 1918 ranges, as Java's InetAddress counts them.</summary>
		public virtual bool isSiteLocalAddress()
		{
			if (fAddress.AddressFamily == AddressFamily.InterNetworkV6)
			{
				return fAddress.IsIPv6SiteLocal;
			}
			byte[] b = fAddress.GetAddressBytes();
			return b[0] == 10 || (b[0] == 172 && (b[1] & 0xF0) == 16) || (b[0] == 192 && b[1] == 168);
		}

		public virtual bool isLoopbackAddress()
		{
			return IPAddress.IsLoopback(fAddress);
		}

		public virtual int getWeight()
		{
			if (isLoopbackAddress() || isLocalAddress())
			{
				return kWeightLoopback;
			}
			if (isLinkLocalAddress())
			{
				return kWeightLinkLocal;
			}
			if (isIPv6Tunnel())
			{
				return kWeightTunnel;
			}
			if (isSiteLocalAddress() || isPrivateAddress())
			{
				return kWeightPrivate;
			}
			return kWeightGlobal;
		}
	}
}
