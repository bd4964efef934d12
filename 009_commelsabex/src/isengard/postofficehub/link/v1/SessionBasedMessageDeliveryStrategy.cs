using System;
using System.IO;
using System.Threading;
using com.melsabex.EDU.oswego.cs.dl.util.concurrent;
using com.melsabex.isengard.postoffice;
using com.melsabex.isengard.postofficehub;
using com.melsabex.isengard.util.thread;
using com.melsabex.util.feedback;

namespace com.melsabex.isengard.postofficehub.link.v1
{
	/// <summary>
	/// One session per connection: a transmit thread writes the transport's outgoing queue into
	/// an isengard object stream, and an IncomingRouteConnector reads the peer's stream. Set-up
	/// returns once both stream headers have been exchanged.
	/// </summary>
	public class SessionBasedMessageDeliveryStrategy : IMessageDeliveryStrategy
	{
		private static readonly Module sModule = new Module("SessionDelivery");

		private ABaseTransport fTransport;
		private OutgoingRouteConnector fOutgoing;
		private IncomingRouteConnector fIncoming;

		public SessionBasedMessageDeliveryStrategy(ABaseTransport transport)
		{
			fTransport = transport;
		}

		public virtual void setUp(String incomingThreadNameFragment, String outgoingNameFragment, bool outgoingConnection)
		{
			PostOfficeHub hub = fTransport.getPostOfficeHub();
			fOutgoing = new OutgoingRouteConnector(fTransport, hub.getKeyedClassLoader());
			fOutgoing.start(fTransport.getThreadFactory(), outgoingNameFragment);
			fIncoming = new IncomingRouteConnector(fTransport, hub.getKeyedClassLoader());
			fIncoming.start(fTransport.getThreadFactory(), incomingThreadNameFragment);
			if (fIncoming.blockUntilRouteEstablished())
			{
				tearDown();
				throw new IOException("Could not open the incoming message stream of " + fTransport);
			}
		}

		public virtual void tearDown()
		{
			if (fOutgoing != null)
			{
				fOutgoing.stop(false);
			}
			if (fIncoming != null)
			{
				fIncoming.stop(false);
			}
		}

		/// <summary>Writes each queued delivery item as address and message. Each item is first
		/// written to a buffer: an item that cannot be serialized is logged and dropped (the
		/// stream caches are rolled back), and only whole items reach the link, which is flushed
		/// when the queue runs empty.</summary>
		private class OutgoingRouteConnector : AThreadedExecutable
		{
			private ABaseTransport fTransport;
			private MemoryStream fBuffer = new MemoryStream();
			private IsengardObjectOutputStream fOutput;
			private Stream fLink;

			/// <summary>Opens the stream; its header goes out at once.</summary>
			internal OutgoingRouteConnector(ABaseTransport transport, com.melsabex.util.io.IKeyedClassLoader keyedClassLoader)
			{
				fTransport = transport;
				fLink = transport.getOutputStream();
				fOutput = new IsengardObjectOutputStream(keyedClassLoader, fBuffer, transport.getSerializationHandler(), transport.getFeedbackChannel());
				sendBuffer();
				fLink.Flush();
			}

			private void sendBuffer()
			{
				fLink.Write(fBuffer.GetBuffer(), 0, (int) fBuffer.Length);
				fBuffer.SetLength(0);
			}

			protected internal override void doTask()
			{
				BoundedChannel channel = fTransport.getTransmitChannel();
				try
				{
					while (isExecuting())
					{
						DeliveryItem item = (DeliveryItem) channel.take();
						fOutput.mark();
						try
						{
							fOutput.writeObject(item.fAddress);
							fOutput.writeObject(item.fMessage);
						}
						catch (Exception e)
						{
							fOutput.rollback();
							fBuffer.SetLength(0);
							fTransport.getFeedbackChannel().error(sModule, "Dropped message that cannot be sent to " + item.fAddress + ": " + item.fMessage, e);
							continue;
						}
						sendBuffer();
						if (channel.peek() == null)
						{
							fLink.Flush();
						}
					}
				}
				catch (ThreadInterruptedException)
				{
					// stopped
				}
				catch (Exception e)
				{
					if (!fTransport.isClosed())
					{
						fTransport.getFeedbackChannel().debug(sModule, "Outgoing messages stopped on " + fTransport.getRouteConnectionInfo(), e);
					}
				}
				finally
				{
					fTransport.notifyTransportDown();
				}
			}
		}
	}
}
