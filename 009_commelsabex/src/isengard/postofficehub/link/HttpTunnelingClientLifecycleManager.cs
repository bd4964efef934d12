using System;
using System.Threading;
using com.melsabex.isengard.postofficehub.link.http;
using com.melsabex.isengard.postofficehub.link.http.client;
using com.melsabex.isengard.util.thread;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;

namespace com.melsabex.isengard.postofficehub.link
{
	/// <summary>
	/// Runs the HTTP tunnel of an HTTP transport in its own thread: it posts the bytes the
	/// transport wrote and feeds the response bytes back to the transport, polling the server
	/// at kPollInterval while neither side has data. A failed exchange closes the adapter,
	/// which ends the transport.
	/// </summary>
	public class HttpTunnelingClientLifecycleManager : AThreadedExecutable
	{
		/// <summary>Milliseconds between empty exchanges.</summary>
		public const int kPollInterval = 500;

		private static readonly Module sModule = new Module("HttpTunnelingClientLifecycleManager");

		private HttpTransportAdapter fAdapter;
		private IModuleFeedbackChannel fFeedback;
		private IndexedProperties fProperties;

		public HttpTunnelingClientLifecycleManager(HttpTransportAdapter adapter, IModuleFeedbackChannel feedback, IndexedProperties properties)
		{
			fAdapter = adapter;
			fFeedback = feedback;
			fProperties = properties;
		}

		protected internal override void doTask()
		{
			string scheme = fAdapter.getSSLContext() != null ? "https" : "http";
			CommonsHttpTunnelingClient client = new CommonsHttpTunnelingClient(scheme, fAdapter.getRemoteHostName(), fAdapter.getRemotePort(), fFeedback, fAdapter.getSSLContext());
			try
			{
				client.connect(fProperties == null ? null : ProxyConfiguration.newInstance(fProperties, fFeedback));
				while (isExecuting() && !CommonsHttpTunnelingClient.sShutdown)
				{
					sbyte[] outgoing = fAdapter.retrieveOutgoingHttpPayloadFromTransport();
					sbyte[] incoming = client.transfer(outgoing == null ? new sbyte[0] : outgoing);
					if (incoming.Length > 0)
					{
						fAdapter.postHttpPayloadToTransport(incoming);
					}
					else if (outgoing == null || outgoing.Length == 0)
					{
						Thread.Sleep(kPollInterval);
					}
				}
			}
			catch (ThreadInterruptedException)
			{
				// stopped
			}
			catch (Exception e)
			{
				if (isExecuting())
				{
					fFeedback.warn(sModule, "HTTP tunnel to " + fAdapter + " failed", e);
				}
			}
			finally
			{
				client.disconnect();
				fAdapter.close();
			}
		}
	}
}
