/*
 * Runs as a route connector task that wraps the transport's input stream in an object input
 * stream, records that stream's version, then delivers incoming messages until told to stop. A
 * latch lets other threads wait in getInputStreamVersion until doTask has read the version or
 * given up, and every path through doTask releases it. On any exit the transport is reported down
 * and the stream closed.
 */
using System;
using System.Net.Sockets;
using System.IO;
using com.melsabex.util.feedback;
using com.melsabex.util.io;
using com.melsabex.util.exception;
using com.melsabex.dotnetglue;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.EDU.oswego.cs.dl.util.concurrent;

namespace com.melsabex.isengard.postofficehub.link.v1
{
	/// <summary>
	/// This object receives messages incoming on the transport and delivers them to clients.
	/// </summary>
	public class IncomingRouteConnector : ARouteConnector
	{
		public IncomingRouteConnector(ABaseTransport transport, IKeyedClassLoader keyedClassLoader)
			: base(transport)
		{
			fKeyedClassLoader = keyedClassLoader;
			// Starts closed, so version readers block until doTask releases it.
			fVersionLatch = new Latch();
			// Both checks fail construction early because getObjectInputStream needs the input
			// stream and the serialization handler.
			if (transport.getInputStream() == null)
			{
				throw new SystemException("There is no input stream for receiving messages.");
			}
			if (transport.getSerializationHandler() == null)
			{
				throw new SystemException("There is no serialization handler.");
			}
		}

		/// <summary>
		/// Returns the last stored version, which is 0 if no stream was ever read.
		/// </summary>
		public virtual int getInputStreamVersion()
		{
			try
			{
				fVersionLatch.acquire();
			}
			catch (System.Threading.ThreadInterruptedException ie)
			{
				throw new UnexpectedExceptionError(ie);
			}
			return fInputStreamVersion;
		}

		protected internal override void doTask()
		{
			IsengardObjectInputStream objectInput = null;
			try
			{
				// Even when skipping work during unloading the latch is released, so waiting
				// readers are not stuck.
				if (CoreCompat.IsAppUnloadingStarted())
				{
					fVersionLatch.release();
					return;
				}
				objectInput = getObjectInputStream(fKeyedClassLoader);
				fInputStreamVersion = objectInput.getStreamVersion();
				fVersionLatch.release();
				if (objectInput != null)
				{
					receiveIncomingMessages(objectInput);
				}
			}
			catch (System.Exception e)
			{
				fVersionLatch.release();
				getFeedbackChannel().error(sModule, "Closing incoming route connector due to unrecoverable error.", e);
			}
			finally
			{
				ThreadGlue.interrupted();
				// Reached on normal loop end as well as on errors.
				getTransport().notifyTransportDown();
				closeObjectInputStream(objectInput);
			}
		}

		private IsengardObjectInputStream getObjectInputStream(IKeyedClassLoader keyedClassLoader)
		{
			IsengardObjectInputStream objectInput = null;
			// Stays true only if construction throws, so the finally reports true on failure and
			// false on success.
			bool shouldNotifyThreadBlocked = true;
			try
			{
				objectInput = new IsengardObjectInputStream(keyedClassLoader, getTransport().getInputStream(), getTransport().getSerializationHandler(), getFeedbackChannel());
				shouldNotifyThreadBlocked = false;
				return objectInput;
			}
			catch (IOException ioe)
			{
				// Logs only when the transport was not already closed, then rethrows to doTask's
				// catch.
				if (!(getTransport().isClosed()))
				{
					getFeedbackChannel().debug(sModule, "Unable to create object input stream.", ioe);
				}
				throw ioe;
			}
			finally
			{
				notifyThreadBlockedOnRouteEstablishment(shouldNotifyThreadBlocked);
			}
		}

		private void closeObjectInputStream(ObjectInputGlue objectInput)
		{
			try
			{
				if (objectInput != null)
				{
					objectInput.close();
				}
			}
			catch (System.Exception)
			{
			}
		}

		private void receiveIncomingMessages(IsengardObjectInputStream objectInput)
		{
			AMessageDeliveryTask messageDelivery = new IncomingMessageDeliveryTask(objectInput, getTransport());
			// Stops when this task stops executing or the delivery task reports no more to
			// deliver.
			while (isExecuting() && messageDelivery.shouldContinueDelivery())
			{
				messageDelivery.deliverNextMessage(true);
			}
		}
		private IKeyedClassLoader fKeyedClassLoader;
		private Latch fVersionLatch;
		private int fInputStreamVersion;
		private static Module sModule = new Module("IncomingRouteConnector");
	}
}
