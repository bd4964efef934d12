using System;
using System.IO;
using System.Collections;

namespace com.melsabex.introscope.agent.environment
{
	/// <summary>
	/// The private sub networks, read from a text of one "address/prefix length" per line (for
	/// example "10.0.0.0/8" or "fc00::/7"); blank lines and lines starting with '#' are skipped.
	/// An address inside one of them counts as a private address.
	/// </summary>
	public class SubNetworks
	{
		private ArrayList fSubNetworks = new ArrayList();

		/// <summary>A null stream gives an empty list: no address is then private.</summary>
		public SubNetworks(Stream subNetworksStream)
		{
			if (subNetworksStream == null)
			{
				return;
			}
			StreamReader reader = new StreamReader(subNetworksStream);
			try
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					line = line.Trim();
					if (line.Length == 0 || line.StartsWith("#"))
					{
						continue;
					}
					int slash = line.IndexOf('/');
					string address = slash < 0 ? line : line.Substring(0, slash).Trim();
					int range = slash < 0 ? (address.IndexOf(':') < 0 ? 32 : 128) : Int32.Parse(line.Substring(slash + 1).Trim());
					fSubNetworks.Add(new SubNetworkDescriptor(address, range));
				}
			}
			finally
			{
				reader.Close();
			}
		}

		/// <summary>True if the address (4 or 16 bytes) falls in one of the sub networks of its family.</summary>
		public virtual bool isInSubNetworks(UnsignedByteArray ipAddress)
		{
			bool isIPv4 = ipAddress.length() == 4;
			for (int i = 0; i < fSubNetworks.Count; i++)
			{
				SubNetworkDescriptor subNetwork = (SubNetworkDescriptor) fSubNetworks[i];
				if (subNetwork.isIPv4() == isIPv4 && subNetwork.isInSubNet(ipAddress))
				{
					return true;
				}
			}
			return false;
		}
	}
}
