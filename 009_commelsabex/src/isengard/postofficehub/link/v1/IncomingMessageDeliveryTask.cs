using System;
using System.IO;
using com.melsabex.isengard.message;
using com.melsabex.isengard.postoffice;
using com.melsabex.util.feedback;

namespace com.melsabex.isengard.postofficehub.link.v1
{
	/// <summary>
	/// Reads the messages arriving on a transport, each as its destination address followed by
	/// the message, and hands them to the hub. Pings only prove the link alive and stop here.
	/// A stream that fails (closed, or out of step after a bad message) ends delivery.
	/// </summary>
	public class IncomingMessageDeliveryTask : AMessageDeliveryTask
	{
		private static readonly Module sModule = new Module("IncomingMessageDelivery");

		private IsengardObjectInputStream fInput;
		private String fRemoteHost;

		public IncomingMessageDeliveryTask(IsengardObjectInputStream input, ABaseTransport transport) : base(transport, sModule)
		{
			fInput = input;
			setContinueDelivery();
		}

		/// <summary>Reads and routes one message; returns the number delivered (0 or 1).</summary>
		public override int deliverNextMessage(bool waitForData)
		{
			Address destination;
			AMessage message;
			try
			{
				destination = (Address) fInput.readObject();
				message = (AMessage) fInput.readObject();
			}
			catch (Exception e)
			{
				setStopDelivery();
				if (!isTransportClosed())
				{
					if (!(e is IOException))
					{
						getTransport().incrementCorruptedMessageCount();
					}
					getFeedbackChannel().debug(sModule, "Incoming messages stopped on " + getTransport().getRouteConnectionInfo(), e);
				}
				return 0;
			}
			if (message is PingMessage)
			{
				return 0;
			}
			if (fRemoteHost == null)
			{
				fRemoteHost = getTransport().getRemoteHostName();
			}
			message.setRemoteHost(fRemoteHost);
			if (fIsTraceEnabled)
			{
				getFeedbackChannel().trace(sModule, "Received " + message + " for " + destination);
			}
			getTransport().routeMessage(message, destination);
			return 1;
		}
	}
}
