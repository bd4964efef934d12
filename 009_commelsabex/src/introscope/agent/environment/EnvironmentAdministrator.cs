using System;
using System.Net;
using System.Net.NetworkInformation;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.spec.server.appmap;
using com.melsabex.util.feedback;
using com.melsabex.util.text;

namespace com.melsabex.introscope.agent.environment
{
	/// <summary>
	/// Knows the agent's host environment: the host name and address the agent reports, the
	/// identifiers of its network interfaces, and the application server callback that names the
	/// agent. Listeners hear when the host's network addresses change.
	/// </summary>
	public class EnvironmentAdministrator
	{
		/// <summary>Told when the host's network addresses change.</summary>
		public interface IEnvironmentChangeListener
		{
			void environmentChanged();
		}

		private static readonly Module sModule = new Module("EnvironmentAdministrator");

		private IModuleFeedbackChannel fFeedback;
		private IStringLocalizer fLocalizer;
		private IAppserverEnvironmentInfoCallback fAppserverEnvironmentInfoCallback;
		private ArrayListGlue fListeners = new ArrayListGlue();

		public EnvironmentAdministrator(IModuleFeedbackChannel feedback, IStringLocalizer localizer)
		{
			fFeedback = feedback;
			fLocalizer = localizer;
			NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(onNetworkAddressChanged);
		}

		/// <summary>The callback can be set once; a second call throws CallbackAlreadySetException.</summary>
		public virtual void setAppserverEnvironmentInfoCallback(IAppserverEnvironmentInfoCallback callback)
		{
			lock (this)
			{
				if (fAppserverEnvironmentInfoCallback != null)
				{
					throw new CallbackAlreadySetException();
				}
				fAppserverEnvironmentInfoCallback = callback;
				System.Threading.Monitor.PulseAll(this);
			}
		}

		/// <summary>
		/// Waits at most maxWaitInMillis for the callback to be set, and returns it, or null if it
		/// is still not set.
		/// </summary>
		public virtual IAppserverEnvironmentInfoCallback waitForAppserverEnvironmentInfoCallback(long maxWaitInMillis)
		{
			lock (this)
			{
				long deadline = DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond + maxWaitInMillis;
				while (fAppserverEnvironmentInfoCallback == null)
				{
					long left = deadline - DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond;
					if (left <= 0)
					{
						break;
					}
					System.Threading.Monitor.Wait(this, TimeSpan.FromMilliseconds(left));
				}
				return fAppserverEnvironmentInfoCallback;
			}
		}

		public virtual void addEnvironmentChangeListener(IEnvironmentChangeListener listener)
		{
			lock (fListeners)
			{
				fListeners.add(listener);
			}
		}

		private void onNetworkAddressChanged(object sender, EventArgs e)
		{
			object[] listeners;
			lock (fListeners)
			{
				listeners = fListeners.toArray();
			}
			for (int i = 0; i < listeners.Length; i++)
			{
				try
				{
					((IEnvironmentChangeListener) listeners[i]).environmentChanged();
				}
				catch (Exception ex)
				{
					fFeedback.debug(sModule, "Environment change listener failed: " + ex.Message);
				}
			}
		}

		/// <summary>The host name of this machine, as the operating system gives it.</summary>
		public virtual string getHostName()
		{
			try
			{
				return Dns.GetHostName();
			}
			catch (Exception e)
			{
				fFeedback.debug(sModule, "Unable to read the host name: " + e.Message);
				return "localhost";
			}
		}

		/// <summary>The host name as DNS resolves it, with its domain; the plain host name if it does not resolve.</summary>
		public virtual string getFullyQualifiedHostname()
		{
			string hostName = getHostName();
			try
			{
				return Dns.GetHostEntry(hostName).HostName;
			}
			catch (Exception e)
			{
				fFeedback.debug(sModule, "Unable to resolve the host name " + hostName + ": " + e.Message);
				return hostName;
			}
		}

		/// <summary>The address of the best identifying interface, IPv4 first; the loopback address if there is none.</summary>
		public virtual string getIPAddress()
		{
			NetworkInterfaceDescriptor[] descriptors = getNetworkInterfaces();
			if (descriptors.Length == 0)
			{
				return IPAddress.Loopback.ToString();
			}
			return descriptors[0].getIpAddressAsString();
		}

		/// <summary>
		/// The identifiers of the host for the application map: host name, domain, MAC address and
		/// the IPv4 and IPv6 addresses of the best identifying interface of each family.
		/// </summary>
		public virtual MapGlue calculateNetInterfaceProperties()
		{
			MapGlue properties = new HashMapGlue();
			NetworkInterfaceDescriptor[] descriptors = getNetworkInterfaces();
			for (int i = 0; i < descriptors.Length; i++)
			{
				NetworkInterfaceDescriptor descriptor = descriptors[i];
				string familyKey = descriptor.getIpAddressFamily() == NetworkInterfaceDescriptor.kIPv6Family ? KAppMapNetInterfaceConstants.kIPV6Address : KAppMapNetInterfaceConstants.kIPV4Address;
				if (properties.containsKey(familyKey))
				{
					continue;
				}
				properties.put(familyKey, descriptor.getIpAddressAsString());
				if (!properties.containsKey(KAppMapNetInterfaceConstants.kHostName))
				{
					properties.put(KAppMapNetInterfaceConstants.kHostName, descriptor.getHostName());
					properties.put(KAppMapNetInterfaceConstants.kDomain, descriptor.getDomainName());
					properties.put(KAppMapNetInterfaceConstants.kMacAddress, descriptor.getMacAddress());
				}
			}
			return properties;
		}

		private NetworkInterfaceDescriptor[] getNetworkInterfaces()
		{
			try
			{
				return new NetworkInterfaceDescriptorFactory(sModule, fFeedback, fLocalizer, null).getAllNetworkInterfaces(NetworkInterfaceDescriptorComparator.IP_FAMILY_ORDER_IPV4_FIRST);
			}
			catch (Exception e)
			{
				fFeedback.debug(sModule, "Unable to list the network interfaces: " + e.Message);
				return new NetworkInterfaceDescriptor[0];
			}
		}
	}
}
