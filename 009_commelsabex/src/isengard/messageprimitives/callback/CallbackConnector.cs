/*
 * Gives a caller an ICallback for a Callback object. The handler is used directly when the
 * callback is local, or reached through an asynchronous message pipe connected to the callback's
 * remote address. Shutdown has two paths: close is the local one and tells the Callback, while
 * pipe or client closing notifies the optional close listener. A flag guarded by a lock ensures
 * that whichever path runs first is the only one that acts.
 */
using System;
using com.melsabex.isengard.postoffice;
using com.melsabex.isengard.messageprimitives.pipe;

namespace com.melsabex.isengard.messageprimitives.callback
{
	
	/// <summary>  Top level class for handling the instantiation of an IsengardCallback instance.
	/// 
	/// </summary>
	public class CallbackConnector:IMessagePipeData, IMessagePipeNotification
	{
		
		private AAsyncMessagePipeEndpoint fEndpoint;
		private bool fIsClosed;
		private ICallbackConnectorCloseNotification fNotification;
		private ICallback fConnector;
		private Callback fCallback;
		
		public CallbackConnector(PostOffice po, Callback remoteCallback, System.Type callbackClass):this(po, remoteCallback, callbackClass, null)
		{
		}
		
		/// <param name="remoteCallback">- Callback Instance that the impl will be created on.
		/// </param>
		/// <param name="callbackClass">- Interface defining the Callback Methods.
		/// </param>
		/// <param name="closeNotification">- Object to be notified if the connection goes away.
		/// </param>
		public CallbackConnector(PostOffice po, Callback remoteCallback, System.Type callbackClass, ICallbackConnectorCloseNotification closeNotification)
		{
			fNotification = closeNotification;
			fIsClosed = false;
			fCallback = remoteCallback;
			
			// An EndpointNotFoundException is thrown for a null callback.
			if (remoteCallback == null)
			{
				throw new EndpointNotFoundException();
			}
			
			// A null remote address means the handler is in-process: it is used directly and the
			// callback learns its connector. Otherwise the pipe's publisher proxy becomes the
			// interface and the endpoint connects to that address.
			Address a = remoteCallback.getRemotePipeAddress();
			if (a == null)
			{
				fConnector = remoteCallback.getHandler();
				remoteCallback.setCallbackConnector(this);
			}
			else
			{
				try
				{
					fEndpoint = new AAsyncMessagePipeEndpoint(po, callbackClass, (IMessagePipeData) this);
				}
				catch (InvalidIsengardInterface e)
				{
					throw new com.melsabex.util.exception.UnexpectedExceptionError(e);
				}

				fConnector = (ICallback) fEndpoint.getPublisher();

				fEndpoint.connectToPipeEndpoint(a);
			}
		}

		public virtual ICallback getInterface()
		{
			return fConnector;
		}

		public virtual bool isClosed()
		{
			lock (this)
			{
				return fIsClosed;
			}
		}
		
		/// <summary>
		/// Closes the pipe, if there is one, and tells the Callback. A second call, or a call after
		/// closing(), returns immediately.
		/// </summary>
		public virtual void close()
		{
			lock (this)
			{
				if (fIsClosed)
				{
					return ;
				}
				fIsClosed = true;
			}
			if (fEndpoint != null)
			{
				fEndpoint.close();
				fEndpoint = null;
			}
			
			fCallback.connectorClose();
		}
		
		/// <summary>
		/// Shutdown path for the remote side. Unlike close, it notifies the close listener instead
		/// of the Callback.
		/// </summary>
		private void  closing()
		{
			lock (this)
			{
				if (fIsClosed)
				{
					return ;
				}
				fIsClosed = true;
			}
			if (fEndpoint != null)
			{
				fEndpoint.close();
				fEndpoint = null;
			}
			if (fNotification != null)
			{
				fNotification.closing(this);
			}
		}
		
		public virtual void  pipeClosed()
		{
			closing();
		}
		
		public virtual void  clientClosing()
		{
			closing();
		}
	}
}
