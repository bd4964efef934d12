using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Text;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.agent.environment;
using com.melsabex.introscope.agent.netinterfacetool;
using com.melsabex.util.feedback;
using com.melsabex.util.text;
using Xunit;

namespace NetInterface.Tests
{
	/// <summary>
	/// The report lists the descriptors best weight first, the asked IP family first among equal
	/// weights, and marks the addresses inside the given sub networks private.
	/// </summary>
	public class NetInterfaceTests
	{
		private static readonly IModuleFeedbackChannel sFeedback = new SystemOutFeedbackChannel("NetInterface.Tests");

		private static Stream text(string s)
		{
			return new MemoryStream(Encoding.ASCII.GetBytes(s));
		}

		private static NetworkInterfaceDescriptor[] descriptors(Stream subNetworks)
		{
			// The 1 is the same family choice the comparator takes, where 1 puts IPv4 ahead of
			// IPv6 among equal weights.
			return new NetworkInterfaceDescriptorFactory(new Module("NetInterface.Tests"), sFeedback, null, subNetworks).getAllNetworkInterfaces(1);
		}

		private static NetworkInterfaceDescriptor loopback(NetworkInterfaceDescriptor[] nds)
		{
			foreach (NetworkInterfaceDescriptor nd in nds)
			{
				if (nd.getIpAddress().Equals(IPAddress.Loopback))
				{
					return nd;
				}
			}
			throw new Exception("no 127.0.0.1 among the interfaces");
		}

		[Fact]
		public void OrdersByWeightThenByAskedFamily()
		{
			// The two descriptors differ only in address family, so any reordering comes from the
			// comparator's family choice alone.
			NetworkInterfaceDescriptor v4 = new NetworkInterfaceDescriptor("lo", "lo", 1, IPAddress.Loopback, null, "h", "", false, false);
			NetworkInterfaceDescriptor v6 = new NetworkInterfaceDescriptor("lo", "lo", 1, IPAddress.IPv6Loopback, null, "h", "", false, false);
			// The IPv6 entry goes in first, so the IPv4-first sort must actually move it.
			ArrayList list = new ArrayList(new object[] { v6, v4 });
			list.Sort(new NetworkInterfaceDescriptorComparator(1));
			Assert.Same(v4, list[0]);
			list.Sort(new NetworkInterfaceDescriptorComparator(-1));
			Assert.Same(v6, list[0]);

			NetworkInterfaceDescriptor[] nds = descriptors(null);
			// Comparing neighbours checks that weights never rise, and an empty or one-item array
			// passes.
			for (int i = 1; i < nds.Length; i++)
			{
				Assert.True(nds[i - 1].getWeight() >= nds[i].getWeight());
			}
			Assert.Equal(NetworkInterfaceDescriptor.kWeightLoopback, loopback(nds).getWeight());
			Assert.True(loopback(nds).isLoopbackAddress());
		}

		[Fact]
		public void MarksAddressesInTheSubNetworksPrivate()
		{
			Assert.True(loopback(descriptors(text("# loopback\n127.0.0.0/8\nfc00::/7\n"))).isPrivateAddress());
			// With no sub-network list, no address is marked private.
			Assert.False(loopback(descriptors(null)).isPrivateAddress());

			// The shipped default list parses, and the loopback network is not in it.
			Stream shipped = ClassGlue.getResourceAsStream(typeof(SubNetworks), "SubNetworks.txt");
			Assert.NotNull(shipped);
			Assert.False(loopback(descriptors(shipped)).isPrivateAddress());
		}

		[Fact]
		public void ReportFindsEveryStringItAsksFor()
		{
			IStringLocalizer localizer = new MultipleResourceBundleStringLocalizer(sFeedback, ClassGlue.getClassLoader(typeof(com.melsabex.introscope.agent.netinterfacetool.NetInterface)), new string[] { "com.melsabex.introscope.agent.netinterfacetool.properties.NetInterfaceStrings", "com.melsabex.introscope.agent.netinterfacetool.properties.NetInterfaceReleaseStrings", "com.melsabex.introscope.agent.properties.AgentStrings" });
			MemoryStream html = new MemoryStream();
			StreamWriter writer = new StreamWriter(html);
			new com.melsabex.introscope.agent.netinterfacetool.NetInterface(sFeedback, localizer, writer, text("127.0.0.0/8")).showAllNetworkInterfaces(1, null);
			// The writer buffers, so without a flush the memory stream may still lack the report's
			// end.
			writer.Flush();
			string report = Encoding.UTF8.GetString(html.ToArray());

			Assert.DoesNotContain("NetInterface.", report);
			Assert.DoesNotContain("_String_Key", report);
			Assert.Contains("<td>127.0.0.1</td>", report);
			// A lookup that finds no text would hand back the key unchanged, so this asserts the
			// bundles hold text for it.
			Assert.NotEqual("Agent_SubNetworks_File_Not_Found", localizer.IStringLocalizer_getLocalizedString("Agent_SubNetworks_File_Not_Found"));
		}
	}
}
