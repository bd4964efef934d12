/*
 * Callback wraps a callback handler so that it can be serialized and sent to another party. On the
 * side that owns a PostOffice, the first writeExternal creates a private pipe endpoint bound to
 * the handler and writes that endpoint's pipe address. A deserialized copy reads only that
 * address, and if it is written again it forwards the saved address unchanged. Closing can go two
 * ways: close on the owner closes the endpoint, while a pipe closed from the far end reaches
 * connectorClose through the endpoint's onPipeClosed and tells the handler it is closing. The
 * fClosed flag, guarded by lock(this), lets either path take effect only once.
 */
using com.melsabex.dotnetglue.java.io;
using com.melsabex.isengard.messageprimitives.pipe;
using com.melsabex.isengard.postoffice;
using com.melsabex.util;
using com.melsabex.util.exception;

namespace com.melsabex.isengard.messageprimitives.callback
{
    public class Callback : ExternalizableGlue, SerializableGlue, ICloseable
    {
		public Callback()
		{
		}

		protected internal Callback(System.Type callbackInterface, ICallback callbackHandler)
		{
			fCallbackHandler = callbackHandler;
			fCallbackInterface = callbackInterface;
		}

		public Callback(PostOffice po, System.Type callbackInterface,  ICallback callbackHandler)
		{
			fPostOffice = po;
			fCallbackHandler = callbackHandler;
			fCallbackInterface = callbackInterface;
		}

		public virtual ICallback getHandler()
		{
			return fCallbackHandler;
		}

		public virtual PostOffice getPostOffice()
		{
			return fPostOffice;
		}

		/// <summary>
		/// The connector is stored before the closed check. A caller attaching to an already closed
		/// callback therefore gets EndpointNotFoundException, but the field is still set.
		/// </summary>
		internal virtual void setCallbackConnector(CallbackConnector notification)
		{
			lock (this)
			{
				fConnector = notification;
				if (fClosed)
				{
					throw new EndpointNotFoundException();
				}
			}
		}

		internal virtual CallbackConnector getConnectorCloseNotification()
		{
			return fConnector;
		}

		public virtual void close()
		{
			lock (this)
			{
				if (fClosed)
					return ;
				
				fClosed = true;
				
				// Closing the endpoint runs onPipeClosed and so connectorClose, which returns at
				// once because fClosed was set just above, so the handler's closing is not called
				// on this path. Without an endpoint, the connector, if one was attached, is told
				// through clientClosing.
				if (fEndpoint != null)
				{
					fEndpoint.close();
					fEndpoint = null;
				}
				else if (fConnector != null)
				{
					fConnector.clientClosing();
				}
			}
		}

		public virtual bool isClosed()
		{
			lock (this)
			{
				return fClosed;
			}
		}

		/// <summary>
		/// Runs when the endpoint reports the pipe closed. The flag is set under the lock, but the
		/// handler's closing is called outside it. A ConnectionException from the handler is
		/// swallowed.
		/// </summary>
		internal virtual void  connectorClose()
		{
			lock (this)
			{
				if (fClosed)
					return ;				
				fClosed = true;
			}
			
			try
			{
				if (fCallbackHandler != null)
				{
					fCallbackHandler.closing();
				}
			}
			catch (ConnectionException)
			{
				// do nothing
			}			
		}

		internal Address getRemotePipeAddress()
		{
			return fPipeAddress;
		}

		public virtual void  readExternal(ObjectInputGlue in_Renamed)
		{
			fPipeAddress = (Address) in_Renamed.readObject();
		}

		public virtual void  writeExternal(ObjectOutputGlue out_Renamed)
		{
			lock(this)
			{
				// A copy built by readExternal has no PostOffice but does have a saved address, so
				// it sends that address on. Any other instance writes the address of its own
				// endpoint.
				if (fPostOffice == null && fPipeAddress != null)
				{
					// if client side only, hand over the saved address
					out_Renamed.writeObject(fPipeAddress);
				}
				else
				{					
				    // The endpoint is created only once and reused by later writes, so every
				    // serialized copy points at the same pipe address. InvalidIsengardInterface
				    // from building it is rethrown as UnexpectedExceptionError.
				    if (fEndpoint == null)
				    {
				        try
				        {
				            fEndpoint = new LocalAsyncMessagePipeEndpoint(this, fPostOffice, fCallbackInterface, fCallbackHandler);
				        }
				        catch (InvalidIsengardInterface e)
				        {
				            throw new UnexpectedExceptionError(e);
				        }
				    }

				    out_Renamed.writeObject(fEndpoint.getPipeAddress());

				    // If close was called before writeExternal is called, close the
                    // endpoint since it is no longer needed.
				    if (fClosed)
				    {
				        fEndpoint.close();
				        fEndpoint = null;
				    }
				}
			}
		}
		
		/// <summary>
		/// The finalizer closes an endpoint that is still open, for example after the callback was
		/// serialized but never closed.
		/// </summary>
		~Callback()
		{
			if (fEndpoint != null)
			{
				fEndpoint.close();
				fEndpoint = null;
			}
		}

		internal virtual bool hasEndpoint()
		{
			return fEndpoint != null;
		}
		
		/// <summary>
		/// This endpoint runs calls on the callback's handler. Its override replaces, rather than
		/// extends, the base onPipeClosed by forwarding closure to the owning Callback.
		/// </summary>
		private class LocalAsyncMessagePipeEndpoint : AAsyncMessagePipeEndpoint
		{
			public LocalAsyncMessagePipeEndpoint(Callback enclosingInstance, PostOffice po, System.Type clazz, IMessagePipeData handler) : base(po, clazz, handler)
			{
				InitBlock(enclosingInstance);
			}

			private void  InitBlock(Callback enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			private Callback enclosingInstance;
			
			public Callback Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}

			protected internal override void  onPipeClosed()
			{
				Enclosing_Instance.connectorClose();
			}
		}

		internal const long serialVersionUID = -7036188355773696061;
		
		private AAsyncMessagePipeEndpoint fEndpoint;
		
		private PostOffice fPostOffice;
		
		private CallbackConnector fConnector;
		
		private ICallback fCallbackHandler;

		private Address fPipeAddress;
		
		private System.Type fCallbackInterface;
		
		private bool fClosed = false;
    }
}
