using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using com.melsabex.util.feedback;
using com.melsabex.util.text;
using com.melsabex.introscope.agent.runtime.dotnet.environment;

namespace com.melsabex.introscope.agent.environment
{
	/// <summary>
	/// Lists every IP address of every network interface of the host as a
	/// NetworkInterfaceDescriptor, best identifying address first.
	/// </summary>
	public class NetworkInterfaceDescriptorFactory
	{
		private Module fModule;
		private IModuleFeedbackChannel fFeedback;
		private IStringLocalizer fLocalizer;
		private SubNetworks fSubNetworks;
		private IMacAddressResolver fMacAddressResolver = new DotNetMacAddressResolver();

		/// <summary>The stream lists the private sub networks (see SubNetworks); it may be null.</summary>
		public NetworkInterfaceDescriptorFactory(Module module, IModuleFeedbackChannel feedback, IStringLocalizer localizer, Stream subNetworksStream)
		{
			fModule = module;
			fFeedback = feedback;
			fLocalizer = localizer;
			fSubNetworks = new SubNetworks(subNetworksStream);
		}

		/// <summary>
		/// ipFamilyOrder is one of the NetworkInterfaceDescriptorComparator.IP_FAMILY_ORDER_*
		/// values. An interface that cannot be read is skipped with a debug message.
		/// </summary>
		public virtual NetworkInterfaceDescriptor[] getAllNetworkInterfaces(int ipFamilyOrder)
		{
			string hostName = Dns.GetHostName();
			string domainName = "";
			IPAddress defaultAddress = null;
			try
			{
				domainName = IPGlobalProperties.GetIPGlobalProperties().DomainName;
				IPAddress[] hostAddresses = Dns.GetHostAddresses(hostName);
				if (hostAddresses.Length > 0)
				{
					defaultAddress = hostAddresses[0];
				}
			}
			catch (Exception e)
			{
				fFeedback.debug(fModule, "Unable to resolve the host name " + hostName + ": " + e.Message);
			}

			ArrayList descriptors = new ArrayList();
			NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();
			for (int i = 0; i < interfaces.Length; i++)
			{
				NetworkInterface ni = interfaces[i];
				try
				{
					UnsignedByteArray mac = fMacAddressResolver.getMacAddress(ni);
					UnicastIPAddressInformationCollection addresses = ni.GetIPProperties().UnicastAddresses;
					foreach (UnicastIPAddressInformation address in addresses)
					{
						IPAddress ip = address.Address;
						bool isPrivate = fSubNetworks.isInSubNetworks(new UnsignedByteArray(ip.GetAddressBytes()));
						descriptors.Add(new NetworkInterfaceDescriptor(ni.Name, ni.Description, i, ip, mac, hostName, domainName, isPrivate, ip.Equals(defaultAddress)));
					}
				}
				catch (Exception e)
				{
					fFeedback.debug(fModule, "Unable to read the network interface " + ni.Name + ": " + e.Message);
				}
			}
			descriptors.Sort(new NetworkInterfaceDescriptorComparator(ipFamilyOrder));
			return (NetworkInterfaceDescriptor[]) descriptors.ToArray(typeof(NetworkInterfaceDescriptor));
		}
	}
}
