// Stand-in for the central server (outside this project): the other transports it listens on.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;

namespace com.melsabex.stubs.server
{
	/// <summary>
	/// The named options of ServerStandIn.exe, each one more listener on 127.0.0.1 for the same
	/// agent stream: --ws PORT (WebSocket, path /transport/socket), --tls PORT CERT.pfx
	/// (TLS with the certificate and key of the file, a PKCS#12 file without password), --http PORT
	/// (HTTP tunnelling, StandInHttpTunnel), and the first and last behind TLS: --wss PORT CERT.pfx
	/// (WebSocket inside TLS) and --https PORT CERT.pfx (HTTP tunnelling inside TLS).
	/// </summary>
	public sealed class StandInTransports
	{
		private int fWebSocketPort = -1;
		private int fTlsPort = -1;
		private int fHttpPort = -1;
		private int fWssPort = -1;
		private int fHttpsPort = -1;
		private X509Certificate2 fCertificate;
		private X509Certificate2 fWssCertificate;
		private X509Certificate2 fHttpsCertificate;

		/// <summary>Takes the named options out of the arguments; returns the rest.</summary>
		public string[] parse(string[] args)
		{
			List<string> rest = new List<string>();
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--ws" && i + 1 < args.Length)
				{
					fWebSocketPort = Int32.Parse(args[++i]);
				}
				else if (args[i] == "--http" && i + 1 < args.Length)
				{
					fHttpPort = Int32.Parse(args[++i]);
				}
				else if (args[i] == "--tls" && i + 2 < args.Length)
				{
					fTlsPort = Int32.Parse(args[++i]);
					fCertificate = new X509Certificate2(args[++i], "");
				}
				else if (args[i] == "--wss" && i + 2 < args.Length)
				{
					fWssPort = Int32.Parse(args[++i]);
					fWssCertificate = new X509Certificate2(args[++i], "");
				}
				else if (args[i] == "--https" && i + 2 < args.Length)
				{
					fHttpsPort = Int32.Parse(args[++i]);
					fHttpsCertificate = new X509Certificate2(args[++i], "");
				}
				else
				{
					rest.Add(args[i]);
				}
			}
			return rest.ToArray();
		}

		public void start(StandInServer server)
		{
			if (fWebSocketPort >= 0)
			{
				server.start(fWebSocketPort, stream => StandInWebSocket.accept(stream), " (WebSocket, ws:// path /transport/socket)");
			}
			if (fTlsPort >= 0)
			{
				X509Certificate2 certificate = fCertificate;
				server.start(fTlsPort, stream => acceptTls(stream, certificate), " (TLS, certificate " + certificate.Subject + ")");
			}
			if (fHttpPort >= 0)
			{
				new StandInHttpTunnel(server, fHttpPort, null);
			}
			if (fWssPort >= 0)
			{
				X509Certificate2 certificate = fWssCertificate;
				server.start(fWssPort, stream => StandInWebSocket.accept(acceptTls(stream, certificate)), " (WebSocket over TLS, wss:// path /transport/socket, certificate " + certificate.Subject + ")");
			}
			if (fHttpsPort >= 0)
			{
				new StandInHttpTunnel(server, fHttpsPort, fHttpsCertificate);
			}
		}

		private static Stream acceptTls(Stream stream, X509Certificate2 certificate)
		{
			SslStream tls = new SslStream(stream, false);
			tls.AuthenticateAsServer(certificate, false, SslProtocols.Tls12 | SslProtocols.Tls11 | SslProtocols.Tls, false);
			return tls;
		}
	}
}
