// Stand-in for the central server (outside this project): the server end of the agent's HTTP
// tunnelling transport (HttpOutgoingConnection, HttpTunnelingClientLifecycleManager,
// CommonsHttpTunnelingClient).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Mono.Security.Interface;
using com.melsabex.isengard.postofficehub.link;
using com.melsabex.isengard.postofficehub.link.http.client;

namespace com.melsabex.stubs.server
{
	/// <summary>
	/// Answers the tunnel's POSTs to CommonsHttpTunnelingClient.kTunnelPath: a request without the
	/// session cookie opens a session (one agent stream, logged in like a socket); each request's
	/// body is fed to the session's stream and the response body carries what the server wrote
	/// to it since the last request. With a certificate it listens for https:// (TLS with that
	/// certificate and its key, through Mono's listener factory) instead of http://.
	/// </summary>
	public sealed class StandInHttpTunnel
	{
		private const string kSessionCookie = "TunnelSession";
		/// <summary>A session without requests for this long ends (the agent went away).</summary>
		private const int kIdleMillis = 15000;

		private StandInServer fServer;
		private HttpListener fListener;
		private Dictionary<string, TunnelStream> fSessions = new Dictionary<string, TunnelStream>();
		private int fSessionCount;

		public StandInHttpTunnel(StandInServer server, int port, X509Certificate2 certificate)
		{
			fServer = server;
			fListener = certificate == null ? new HttpListener() : MonoTlsProviderFactory.CreateHttpListener(certificate);
			string scheme = certificate == null ? "http" : "https";
			fListener.Prefixes.Add(scheme + "://127.0.0.1:" + port + "/");
			fListener.Start();
			Thread thread = new Thread(new ThreadStart(serve));
			thread.IsBackground = true;
			thread.Name = "Server Stand-in HTTP Tunnel";
			thread.Start();
			server.print("Listening on 127.0.0.1:" + port + (certificate == null ? " (HTTP tunnelling, " : " (HTTP tunnelling over TLS, ") + scheme + ":// path " + CommonsHttpTunnelingClient.kTunnelPath + (certificate == null ? ")" : ", certificate " + certificate.Subject + ")"));
		}

		private void serve()
		{
			while (fListener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = fListener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				try
				{
					exchange(context);
				}
				catch (Exception e)
				{
					fServer.print("HTTP tunnel request failed: " + e.Message);
					context.Response.Abort();
				}
			}
		}

		private void exchange(HttpListenerContext context)
		{
			HttpListenerRequest request = context.Request;
			HttpListenerResponse response = context.Response;
			if (request.HttpMethod != "POST" || request.Url.AbsolutePath.TrimEnd('/') != CommonsHttpTunnelingClient.kTunnelPath)
			{
				response.StatusCode = 404;
				response.Close();
				return;
			}
			Cookie cookie = request.Cookies[kSessionCookie];
			TunnelStream session = null;
			lock (fSessions)
			{
				if (cookie != null)
				{
					fSessions.TryGetValue(cookie.Value, out session);
				}
				if (session == null)
				{
					string id = Convert.ToString(Interlocked.Increment(ref fSessionCount));
					session = new TunnelStream();
					fSessions[id] = session;
					response.SetCookie(new Cookie(kSessionCookie, id, "/"));
					ServerSocketTransport transport = new ServerSocketTransport(session, request.RemoteEndPoint, KIsengardConstants.kIsengardProtocolVersion);
					Thread login = new Thread(() => fServer.login(transport, request.RemoteEndPoint));
					login.IsBackground = true;
					login.Name = "Server Stand-in Login";
					login.Start();
				}
			}
			MemoryStream body = new MemoryStream();
			request.InputStream.CopyTo(body);
			session.feed(body.ToArray());
			byte[] reply = session.drain();
			response.ContentType = "application/octet-stream";
			response.ContentLength64 = reply.Length;
			response.OutputStream.Write(reply, 0, reply.Length);
			response.Close();
		}

		/// <summary>
		/// The agent stream of one session: reads take the request bodies' bytes (blocking until
		/// some come; the end once the session is idle or closed), writes wait for the next response.
		/// </summary>
		private sealed class TunnelStream : StandInStream
		{
			private MemoryStream fIncoming = new MemoryStream();
			private int fIncomingPosition;
			private MemoryStream fOutgoing = new MemoryStream();
			private DateTime fLastRequest = DateTime.UtcNow;
			private bool fClosed;

			public void feed(byte[] bytes)
			{
				lock (this)
				{
					fLastRequest = DateTime.UtcNow;
					fIncoming.Write(bytes, 0, bytes.Length);
					Monitor.PulseAll(this);
				}
			}

			public byte[] drain()
			{
				lock (this)
				{
					byte[] bytes = fOutgoing.ToArray();
					fOutgoing.SetLength(0);
					return bytes;
				}
			}

			public override int Read(byte[] buffer, int offset, int count)
			{
				lock (this)
				{
					while (fIncomingPosition == fIncoming.Length)
					{
						if (fClosed || (DateTime.UtcNow - fLastRequest).TotalMilliseconds > kIdleMillis)
						{
							return 0;
						}
						Monitor.Wait(this, 1000);
					}
					int n = (int) Math.Min(count, fIncoming.Length - fIncomingPosition);
					Array.Copy(fIncoming.GetBuffer(), fIncomingPosition, buffer, offset, n);
					fIncomingPosition += n;
					if (fIncomingPosition == fIncoming.Length)
					{
						fIncoming.SetLength(0);
						fIncomingPosition = 0;
					}
					return n;
				}
			}

			public override void Write(byte[] buffer, int offset, int count)
			{
				lock (this)
				{
					fOutgoing.Write(buffer, offset, count);
				}
			}

			public override void Close()
			{
				lock (this)
				{
					fClosed = true;
					Monitor.PulseAll(this);
				}
				base.Close();
			}

			public override void Flush()
			{
			}
		}
	}
}
