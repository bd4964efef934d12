/*
 * Writes an HTML table describing each network interface that NetworkInterfaceDescriptorFactory
 * reports. Main builds a console feedback channel and a localizer, then reads two optional
 * arguments: the IP family order and a subnetworks file path. It opens that file, or the embedded
 * SubNetworks.txt when no path is given, writes the report to a temporary .html file through one
 * NetInterface, and tries to show it in a browser. If the launch fails, the file's text is copied
 * to the console. The process exits with 0 only after a successful launch, and with 1 on every
 * other path.
 */
using System;

namespace com.melsabex.introscope.agent.netinterfacetool
{
	using MelsabexStringBuilder = com.melsabex.util.MelsabexStringBuilder;
	using Module = com.melsabex.util.feedback.Module;
	using IModuleFeedbackChannel = com.melsabex.util.feedback.IModuleFeedbackChannel;
	using SystemOutFeedbackChannel = com.melsabex.util.feedback.SystemOutFeedbackChannel;
	using MultipleResourceBundleStringLocalizer = com.melsabex.util.text.MultipleResourceBundleStringLocalizer;
	using IStringLocalizer = com.melsabex.util.text.IStringLocalizer;
	using IntegerGlue = com.melsabex.dotnetglue.java.lang.IntegerGlue;
	using ClassGlue = com.melsabex.dotnetglue.java.lang.ClassGlue;
	using FileGlue = com.melsabex.dotnetglue.java.io.FileGlue;
	using SubNetworks = com.melsabex.introscope.agent.environment.SubNetworks;
	using NetworkInterfaceDescriptorFactory = com.melsabex.introscope.agent.environment.NetworkInterfaceDescriptorFactory;
	using NetworkInterfaceDescriptor = com.melsabex.introscope.agent.environment.NetworkInterfaceDescriptor;
	using System.IO;
	using System.Text;
	using System.Net.NetworkInformation;

	public class NetInterface
	{
		/// <summary>
		/// Identifies this tool to the descriptor factory and in error feedback.
		/// </summary>
		private static readonly Module module = new Module("NetInterface");

		/// <summary>
		/// Positions in the command-line arguments.
		/// </summary>
		private const int IP_FAMILY_ORDER_ARG = 0;
		private const int SUB_NETWORKS_ARG = 1;

		private IModuleFeedbackChannel feedback;
		private IStringLocalizer localizer;
		private NetworkInterfaceDescriptorFactory nidFactory;
		private StreamWriter writer;

		/// <summary>
		/// The writer belongs to the caller, which must close it after showAllNetworkInterfaces.
		/// The subnetworks stream is handed straight to the factory.
		/// </summary>
		public NetInterface(IModuleFeedbackChannel feedback, IStringLocalizer localizer, StreamWriter writer, Stream subNetworksStream)
		{
			this.feedback = feedback;
			this.localizer = localizer;
			nidFactory = new NetworkInterfaceDescriptorFactory(module, this.feedback, this.localizer, subNetworksStream);
			this.writer = writer;
		}

		/// <summary>
		/// Order matters: the header opens the html and table elements, each interface adds one
		/// row, and the footer closes the table and document. subNetworksFile is used only for the
		/// footer text, with null meaning the default resource.
		/// </summary>
		public virtual void showAllNetworkInterfaces(int ipFamilyOrder, string subNetworksFile)
		{
			writeHeader();
			NetworkInterfaceDescriptor[] nds = nidFactory.getAllNetworkInterfaces(ipFamilyOrder);
			for (int i = 0; i < nds.Length; ++i)
			{
				showNetworkInterface(nds[i]);
			}
			writeFooter(ipFamilyOrder, subNetworksFile);
		}

		private void showNetworkInterface(NetworkInterfaceDescriptor nid)
		{
			// The 14 values must line up with the 14 headers in writeHeader and the colspan of 14
			// in the header row.
			string[] values = new string[14];
			values[0] = nid.getShortName();
			values[1] = nid.getDisplayName();
			values[2] = nid.getIpAddressFamily();
			// The interface's default address is shown in bold.
			values[3] = formatIPAddress(nid.isDefaultIPAddress(), nid.getIpAddressAsString());
			values[4] = nid.getMacAddress();
			values[5] = nid.getHostName();
			values[6] = nid.getDomainName();
			values[7] = booleanToString(nid.isLocalAddress());
			values[8] = booleanToString(nid.isPrivateAddress());
			values[9] = booleanToString(nid.isIPv6Tunnel());
			values[10] = booleanToString(nid.isLinkLocalAddress());
			values[11] = booleanToString(nid.isSiteLocalAddress());
			values[12] = booleanToString(nid.isLoopbackAddress());
			values[13] = IntegerGlue.toString(nid.getWeight());
			writeColumnValues(values);
		}

		private string formatIPAddress(bool isDefault, string ipAddress)
		{
			MelsabexStringBuilder buf = new MelsabexStringBuilder();
			if (isDefault)
			{
				buf.append("<b>");
			}
			buf.append(ipAddress);
			if (isDefault)
			{
				buf.append("</b>");
			}
			return buf.ToString();
		}

		private string getHTMLHeader(string title)
		{
			string platform = getPlatformDescription();
			// Leaves the table open after a title row that spans all 14 columns and names the
			// platform, release and build. writeHeader, the rows and writeFooter continue and
			// close it.
			MelsabexStringBuilder header = new MelsabexStringBuilder().append("<!DOCTYPE html PUBLIC \"-//W3C//DTD HTML 4.01//EN\" \"http://www.w3.org/TR/html4/strict.dtd\">").append("<html lang=\"en\"><head><meta http-equiv=\"content-type\" content=\"text/html; charset=utf-8\"><title>").append(title).append("</title>").append("</head><body><table border=\"1\"><tr><td colspan=\"14\" align=\"center\">").append(localizer.IStringLocalizer_getFormattedLocalizedString("NetInterface.Network_Interfaces_Supported_By", platform)).append(" ").append(localizer.IStringLocalizer_getFormattedLocalizedString("NetInterface.Build", localizer.IStringLocalizer_getLocalizedString("Release_String_Key"), localizer.IStringLocalizer_getLocalizedString("Build_Number_String_Key"))).append("</td></tr>");
			return header.ToString();
		}

		private string getHTMLFooter()
		{
			return "</body></html>";
		}

		private void writeHeader()
		{
			writer.Write(getHTMLHeader(localizer.IStringLocalizer_getLocalizedString("NetInterface.Network_Interfaces")));
			string[] headers = new string[14];
			headers[0] = localizer.IStringLocalizer_getLocalizedString("NetInterface.Name");
			headers[1] = localizer.IStringLocalizer_getLocalizedString("NetInterface.Display_Name");
			headers[2] = localizer.IStringLocalizer_getLocalizedString("NetInterface.IP_Family");
			headers[3] = localizer.IStringLocalizer_getLocalizedString("NetInterface.IP_Address");
			headers[4] = localizer.IStringLocalizer_getLocalizedString("NetInterface.MAC_Address");
			headers[5] = localizer.IStringLocalizer_getLocalizedString("NetInterface.Host_Name");
			headers[6] = localizer.IStringLocalizer_getLocalizedString("NetInterface.Domain");
			headers[7] = localizer.IStringLocalizer_getLocalizedString("NetInterface.Local");
			headers[8] = localizer.IStringLocalizer_getLocalizedString("NetInterface.Private");
			headers[9] = localizer.IStringLocalizer_getLocalizedString("NetInterface.Tunnel");
			headers[10] = localizer.IStringLocalizer_getLocalizedString("NetInterface.Link_Local");
			headers[11] = localizer.IStringLocalizer_getLocalizedString("NetInterface.Site_Local");
			headers[12] = localizer.IStringLocalizer_getLocalizedString("NetInterface.Loopback");
			headers[13] = localizer.IStringLocalizer_getLocalizedString("NetInterface.Weight");
			writeColumnHeaders(headers);
		}

		private void writeFooter(int ipFamilyOrder, string subNetworksFile)
		{
			writer.Write("</table>");
			// The sign of ipFamilyOrder picks the label: above 0 means IPv4 first, below 0 means
			// IPv6 first, and 0 means no order.
			writer.Write("<p>" + localizer.IStringLocalizer_getFormattedLocalizedString("NetInterface.IPFamilyOrder", ipFamilyOrder > 0 ? localizer.IStringLocalizer_getLocalizedString("NetInterface.IPFamilyOrder.IPv4First") : (ipFamilyOrder < 0 ? localizer.IStringLocalizer_getLocalizedString("NetInterface.IPFamilyOrder.IPv6First") : localizer.IStringLocalizer_getLocalizedString("NetInterface.IPFamilyOrder.None"))) + "</p>");
			writer.Write("<p>" + localizer.IStringLocalizer_getFormattedLocalizedString("NetInterface.SubNetworksFile", subNetworksFile == null ? localizer.IStringLocalizer_getLocalizedString("NetInterface.SubNetworksFile.Default") : subNetworksFile) + "</p>");
			writer.Write(getHTMLFooter());
		}

		private void writeColumnHeaders(string[] headers)
		{
			writer.Write("<tr>");
			for (int i = 0; i < headers.Length; ++i)
			{
				writer.Write("<th>" + headers[i] + "</th>");
			}
			writer.Write("</tr>");
		}

		private void writeColumnValues(string[] values)
		{
			writer.Write("<tr>");
			for (int i = 0; i < values.Length; ++i)
			{
				// A missing value becomes an empty cell so the columns stay aligned.
				string val = values[i] == null ? "" : values[i];
				writer.Write("<td>" + val + "</td>");
			}
			writer.Write("</tr>");
		}

		private string getPlatformDescription()
		{
			string domainName = "";

			IPGlobalProperties ipProperties = IPGlobalProperties.GetIPGlobalProperties();
			// Joins host and domain with a dot, so an empty domain leaves a trailing dot, as in
			// "host.".
			domainName = ipProperties.HostName + "." + ipProperties.DomainName;

			return localizer.IStringLocalizer_getFormattedLocalizedString("NetInterface.DotNET_Environment", Environment.OSVersion.ToString(), Environment.Version.ToString(), domainName);
		}

		private string booleanToString(bool b)
		{
			return localizer.IStringLocalizer_getLocalizedString(b ? "NetInterface.True" : "NetInterface.False");
		}

		private static IStringLocalizer makeStringLocalizer(IModuleFeedbackChannel feedback)
		{
			// The localizer draws its strings from these three resource bundles.
			string[] agentResourceBundles = new string[]{"com.melsabex.introscope.agent.netinterfacetool.properties.NetInterfaceStrings", "com.melsabex.introscope.agent.netinterfacetool.properties.NetInterfaceReleaseStrings", "com.melsabex.introscope.agent.properties.AgentStrings"};
			IStringLocalizer result = new MultipleResourceBundleStringLocalizer(feedback, ClassGlue.getClassLoader(typeof(NetInterface)), agentResourceBundles);
			return result;
		}

		private static void copy(Stream inStream, TextWriter outWriter)
		{
			// Reads the whole stream into a buffer sized from its Length, stopping early if Read
			// returns 0. The bytes are then decoded as ASCII, so any non-ASCII character in the
			// UTF-8 report comes out as '?'.
			byte[] bytes = new byte[inStream.Length];
			int remaining = (int)inStream.Length;
			int offset = 0;

			int nRead;
			while (remaining > 0)
			{
				nRead = inStream.Read(bytes, offset, remaining);
				if (nRead == 0)
				{
					break;
				}
				offset += nRead;
				remaining -= nRead;
			}

			Encoding enc = Encoding.ASCII;
			char[] chars = new char[enc.GetCharCount(bytes, 0, bytes.Length)];
			enc.GetChars(bytes, 0, bytes.Length, chars, 0);
			outWriter.Write(chars);
		}

		[STAThread]
		public static void Main(string[] args)
		{
			IModuleFeedbackChannel feedback = new SystemOutFeedbackChannel(typeof(NetInterface).FullName);
			IStringLocalizer localizer = makeStringLocalizer(feedback);

			// Defaults to 1, which the footer reports as IPv4 first.
			int ipFamilyOrder = 1;

			if (args.Length > IP_FAMILY_ORDER_ARG)
			{
				ipFamilyOrder = IntegerGlue.parseInt(args[IP_FAMILY_ORDER_ARG]);
			}

			string subNetworksArg = null;
			try
			{
				Stream subNetworksStream = null;
				if (args.Length > SUB_NETWORKS_ARG)
				{
					subNetworksArg = args[SUB_NETWORKS_ARG];
					subNetworksStream = new FileStream(subNetworksArg, FileMode.Open, FileAccess.Read);
				}
				else
				{
					// With no file argument, the subnetwork list comes from the embedded
					// SubNetworks.txt resource next to the SubNetworks type.
					subNetworksStream = ClassGlue.getResourceAsStream(typeof(SubNetworks), "SubNetworks.txt");
					if (subNetworksStream == null)
					{
						throw new System.Exception(localizer.IStringLocalizer_getLocalizedString("NetInterface.NoDefaultSubNetworksTxt"));
					}
				}

				FileGlue outFile = FileGlue.createTempFile("NetInterfaces", ".html");
				// UTF-8 without a byte order mark, matching the charset the HTML header declares.
				StreamWriter outWriter = new StreamWriter(outFile.getAbsolutePath(), false, new UTF8Encoding(false));
				NetInterface netInterface = new NetInterface(feedback, localizer, outWriter, subNetworksStream);
				netInterface.showAllNetworkInterfaces(ipFamilyOrder, subNetworksArg);

				// Closing flushes the report before a browser or the fallback copy reads the file.
				outWriter.Close();
				String file = "file:///" + outFile.getAbsolutePath().Replace(Path.DirectorySeparatorChar, '/');
				if (BrowserLauncher.openURL(file))
				{
					// Success.  We're gone.
					Environment.Exit(0);
				}
				// The browser could not be launched, so the report's text goes to the console
				// instead.
				FileStream source = new FileStream(outFile.getAbsolutePath(), FileMode.Open, FileAccess.Read);
				copy(source, Console.Out);
			}
			catch (FileNotFoundException)
			{
				// subNetworksArg is null here when no file argument was given.
				feedback.error(module, localizer.IStringLocalizer_getFormattedLocalizedString("Agent_SubNetworks_File_Not_Found", subNetworksArg));
			}
			catch (System.FormatException e)
			{
				feedback.error(e);
			}
			catch (System.Exception t)
			{
				feedback.error(t);
			}

			// Reached after any error and after the console fallback, so both report exit code 1.
			Environment.Exit(1);
		}
	}
}
