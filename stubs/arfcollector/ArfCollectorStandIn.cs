// Stand-in for the ARF collector (outside this project): listens for the agent's two ARF links.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace com.melsabex.stubs.arfcollector
{
	/// <summary>
	/// ArfCollectorStandIn.exe [profile] [command ...]: listens on 127.0.0.1 at the port of the
	/// profile's collector.url (the agent's own default, tcp://localhost:5005, when the profile names
	/// none or is not given) and prints every JSON line the agent sends, prefixed by the link it
	/// came on. On each command link (the one that opens with "commandConn") it first sends "speak",
	/// which the agent answers with its "arf" line and which lets its data link start, and then each
	/// command given on the command line, one JSON line each, for example
	/// {"op":"config","cmd":"map","fn":"Name","fnid":1}.
	/// </summary>
	public static class ArfCollectorStandIn
	{
		private const string kCollectorUrlKey = "collector.url";
		private const string kDefaultCollectorUrl = "tcp://localhost:5005";
		private const string kSpeak = "{\"op\":\"speak\"}";

		private static readonly object sOutputLock = new object();
		private static string[] sCommands = new string[0];

		public static int Main(string[] args)
		{
			string url = kDefaultCollectorUrl;
			int firstCommand = 0;
			if (args.Length > 0 && !args[0].TrimStart().StartsWith("{"))
			{
				url = readCollectorUrl(args[0]) ?? kDefaultCollectorUrl;
				firstCommand = 1;
			}
			sCommands = new string[args.Length - firstCommand];
			Array.Copy(args, firstCommand, sCommands, 0, sCommands.Length);

			// the agent's own parsing: an address without a scheme is taken as tcp
			Uri parsed = new Uri(url.Contains("://") ? url : "tcp://" + url);
			TcpListener listener = new TcpListener(IPAddress.Loopback, parsed.Port);
			listener.Start();
			print("listening on 127.0.0.1:" + parsed.Port);
			while (true)
			{
				TcpClient client = listener.AcceptTcpClient();
				Thread thread = new Thread(() => serve(client));
				thread.IsBackground = true;
				thread.Start();
			}
		}

		/// <summary>The collector.url value of a key=value profile, or null.</summary>
		private static string readCollectorUrl(string profile)
		{
			foreach (string raw in File.ReadAllLines(profile))
			{
				string line = raw.Trim();
				if (line.StartsWith("#") || line.StartsWith("!"))
				{
					continue;
				}
				int separator = line.IndexOfAny(new char[] { '=', ':' });
				if (separator > 0 && line.Substring(0, separator).Trim() == kCollectorUrlKey)
				{
					return line.Substring(separator + 1).Trim();
				}
			}
			return null;
		}

		private static void serve(TcpClient client)
		{
			string link = "link " + client.Client.RemoteEndPoint;
			try
			{
				using (client)
				{
					NetworkStream stream = client.GetStream();
					StreamReader reader = new StreamReader(stream, new UTF8Encoding(false));
					StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false));
					string line = reader.ReadLine();
					if (line == null)
					{
						return;
					}
					if (line.Contains("\"commandConn\""))
					{
						link = "command";
					}
					else if (line.Contains("\"dataConn\""))
					{
						link = "data";
					}
					print(link + ": " + line);
					if (link == "command")
					{
						writer.WriteLine(kSpeak);
						foreach (string command in sCommands)
						{
							writer.WriteLine(command);
						}
						writer.Flush();
					}
					while ((line = reader.ReadLine()) != null)
					{
						print(link + ": " + line);
					}
					print(link + ": closed");
				}
			}
			catch (IOException e)
			{
				print(link + ": " + e.Message);
			}
		}

		private static void print(string text)
		{
			lock (sOutputLock)
			{
				Console.WriteLine(text);
				Console.Out.Flush();
			}
		}
	}
}
