/*
 * An asynchronous one-way message pipe endpoint built on a Mailbox. Outgoing calls go through a
 * proxy of the pipe interface whose every method lands in invoke, which wraps the call in a
 * MethodCallMessage (compressed or not) stamped with a write sequence number and sends it to the
 * connected peer. Incoming method calls reach the handler in sequence-number order, and early
 * arrivals are held in an out-of-sequence list. Open, close and undeliverable messages drive
 * fState from kOpen to kClosing or kClosed. A client calls connectToPipeEndpoint after
 * construction so that the peer learns its address from the open message.
 */
using System;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.lang.reflect;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.isengard.message;
using com.melsabex.isengard.postoffice;
using com.melsabex.util.exception;
using com.melsabex.util.feedback;
using com.melsabex.wilyassert;

namespace com.melsabex.isengard.messageprimitives.pipe
{
    public class AAsyncMessagePipeEndpoint : Mailbox, InvocationHandlerGlue
    {		
		public AAsyncMessagePipeEndpoint(): base()
		{
		}
		
		public AAsyncMessagePipeEndpoint(PostOffice po, System.Type pipeInterface, IMessagePipeData callHandler): base(po)
		{		
			initialize(pipeInterface, callHandler);
		}
		
		/// <summary>
		/// This constructor is for subclasses that act as their own handler: this is cast to
		/// IMessagePipeData. A subclass that does not implement it gets an error logged and
		/// UnexpectedExceptionError thrown.
		/// </summary>
		public AAsyncMessagePipeEndpoint(PostOffice po, System.Type pipeInterface): base(po)
		{
			try
			{
			    initialize(pipeInterface, (IMessagePipeData) this);
			}
			catch (System.InvalidCastException e)
			{
				getFeedbackChannel().error(sModule, "The class " + this.GetType().ToString() + " must implement the interface " + typeof(IMessagePipeData).Name);
				throw new UnexpectedExceptionError(e);
			}
		}
		
		private void  initialize(Type pipeInterface, IMessagePipeData callHandler)
		{
			InterfaceValidationUtilities.validateInterface(pipeInterface, typeof(IMessagePipeData));		    
			
			fInterfaceVersion = InterfaceUtilities.getInterfaceVersion(pipeInterface);
			
			// The proxy's invocation handler is this endpoint, so every call on the object from
			// getPublisher reaches invoke.
			fPublisherInterface = ProxyGlue.newProxyInstance(ClassGlue.getClassLoader(pipeInterface), new Type[]{pipeInterface}, this);
						
			setInvocationHandler(callHandler);
			
			fMethodHandler = callHandler;
			
			// Compression is decided per interface and is on when the pipe interface is assignable
			// to IIsengardCompressed.
			fCompressed = (typeof(com.melsabex.isengard.messageprimitives.service.IIsengardCompressed)).IsAssignableFrom(pipeInterface);
			
			// Every endpoint built with an interface is open and accepts calls at once; kCreated
			// remains only for the no-argument constructor.
			fState = kOpen;
		}
		
		/// <summary>
		/// The peer is stored before sending, so a reply to the open message already has a target.
		/// An undeliverable open surfaces as EndpointNotFoundException.
		/// </summary>
		public void  connectToPipeEndpoint(Address connectTo)
		{
		    fConnectedTo = connectTo;
		    
		    closeOnPODisconnect(fConnectedTo.getPostOffice());
		    
		    PipeOpenMessage open = new PipeOpenMessage();	    

			try
			{
				sendMessage(open, fConnectedTo);
			}
			catch (MessageUndeliverableException)
			{
				throw new EndpointNotFoundException();
			}
		}
		
		public Object getPublisher()
		{
			return fPublisherInterface;
		}

		public virtual void  setShouldTrace(bool shouldTrace)
		{
			fTraceMessages = shouldTrace;
		}
		
        public Address getPipeAddress()
        {
            return getAddress();
        }

		virtual public Object invoke(Object proxy, System.Reflection.MethodInfo method, Object[] args)
		{
			int state;
			Address connectedTo;
			short sequenceNumber;
			// State, peer and the next write number are read together under the lock, and the
			// message is sent outside it. Calls are one-way, so the result is always null.
			// kCreated, kClosing and kClosed all throw PipeNotOpenException.
			lock (this)
			{
				state = fState;
				connectedTo = fConnectedTo;
				// The counter is a short. In C#'s default unchecked context it wraps from 32767 to
				// -32768, and the reader's counter wraps the same way, so the two stay in step.
				short tempWriteSequenceNumber = fWriteSequenceNumber++;
				sequenceNumber = tempWriteSequenceNumber;
			}
			
			switch (state)
			{

				case kCreated: 
				case kClosing: 
				case kClosed:
					throw new PipeNotOpenException();
					
				case kOpen: 
					
					Assertion.melsabexAssert(connectedTo != null);
					
					MethodCallMessage msg;
					if (fCompressed)
					{
						msg = new CompressedMethodCallMessage(method, fInterfaceVersion, args);
					}
					else
					{
						msg = new MethodCallMessage(method, fInterfaceVersion, args);
					}
					
					if (fTraceMessages)
					{
						msg.setShouldTrace();
					}

					msg.setSequenceNumber(sequenceNumber);
					sendMessage(msg, connectedTo);
					break;
				}
			
			return null;
		}
				
		public override void  close()
		{
			int state;
			// Snapshotting and setting the state under the lock decides what this call does. From
			// kOpen it sends a close to the peer. From kClosing, where the peer closed first, it
			// sends nothing. From kClosed it skips base.close, so the mailbox is closed once.
			// onPipeClosed runs on every call.
			lock (this)
			{
				state = fState;
				fState = kClosed;
			}
			
			onPipeClosed();
			
			if (state == kOpen)
			{
				sendCloseMessage();
			}
			
			if (state != kClosed)
			{
			    base.close();
			}
		}
		
		public virtual bool isOpen()
		{
			lock (this)
			{
				return fState == kOpen;
			}
		}
		
		/// <summary>
		/// Any state other than kOpen counts as closed, including kCreated and kClosing.
		/// </summary>
		public virtual bool isClosed()
		{
			lock (this)
			{
				return fState != kOpen;
			}
		}
		
        public virtual bool isConnected()
        {
            // isOpen takes the same monitor, and C# locks are re-entrant, so the nested lock does
            // not deadlock.
            lock (this)
            {
                return (isOpen() && fConnectedTo != null);
            }
		}
		
		private void  sendCloseMessage()
		{
			lock (this)
			{
				if (fConnectedTo != null)
				{
					// send the close message to the other end.
					// If it fails it means the other end is already closed.
					PipeCloseMessage close = new PipeCloseMessage();
					try
					{
						sendMessage(close, fConnectedTo);
					}
					catch (MessageUndeliverableException)
					{
						// ignore
					}
				}
			}
		}

        private void queueOutOfSequenceMessages(AMessage message)
        {
            if (fOutOfSequenceList == null)
            {
                // The list is created the first time a message arrives out of order.
                fOutOfSequenceList = new LinkedListGlue();
            }
            fOutOfSequenceList.add(message);
        }

        /// <summary>
        /// Performs a linear search for the message carrying the wanted number and removes it when
        /// found. Returns null when nothing matching is queued.
        /// </summary>
        private AMessage dequeueOutOfSequenceMessages(short sequenceNumber)
        {
            if (fOutOfSequenceList == null || fOutOfSequenceList.isEmpty())
            {
                return null;
            }

            IteratorGlue iter = fOutOfSequenceList.iterator();
            while (iter.hasNext())
            {
                AMessage retval = (AMessage)iter.next();
                if (retval.getSequenceNumber() == sequenceNumber)
                {
                    iter.remove();
                    return retval;
                }
            }

            return null;
        }

		override public void receiveMessage(AMessage message)
		{
			// A method call whose number differs from the expected read number is parked and the
			// method returns. A matching call is run, the expected number advances, and any parked
			// message that now matches is run in the same loop. Example: expecting 0, message 1
			// arrives and is parked. Message 0 then arrives and runs, the expected number becomes
			// 1, the parked 1 is taken out and runs, the expected number becomes 2, nothing else
			// matches and the method returns.
			while (message is MethodCallMessage)
			{
				lock (this)
				{
					// A call arriving after this end stopped being open is answered with a close
					// message instead of being run.
					if (fState != kOpen)
					{
						sendCloseMessage();
						return ;
					}

				    short msgSequenceNumber = message.getSequenceNumber();
                    if (msgSequenceNumber != fReadSequenceNumber)
                    {
                        queueOutOfSequenceMessages(message);
                        return;
                    }
                    fReadSequenceNumber++;
					
                    // A handler failure is logged and does not stall the sequence, because the
                    // read number has already advanced. PipeNotOpenException is logged only at
                    // debug level.
                    try
                    {
                        MethodCallUtilities.callInterface(fMethodHandler, (MethodCallMessage)message);
                    }
                    catch (System.Exception t)
                    {
						IModuleFeedbackChannel feedback = getFeedbackChannel();
						if (!(t is PipeNotOpenException))
						{
							feedback.error(sModule, "Caught exception while handling stream message. " + t.ToString());
						}
						else
						{
							feedback.debug(sModule, "Caught exception while handling stream message.", t);
						}
                    }
				    
                    message = dequeueOutOfSequenceMessages(fReadSequenceNumber);
				    if (message != null)
				    {
				        continue;
				    }

					return;
				}
			}
			if (message is PipeCloseMessage)
			{
				lock (this)
				{
					// The pipe has been close at this end, the pipe disconnect message
					// is the acknowledgement of that 
					if (fState == kClosed)
					{
						return ;
					}

					// Moving to kClosing before close() makes close skip sending a close back to
					// the peer while still closing the mailbox.
					fState = kClosing;					
				}
				
				close();
			}
			else if (message is PipeOpenMessage)
			{
				lock (this)
				{
					// The sender of the open message becomes the peer, and the assertion requires
					// that no peer was set yet. An endpoint that is no longer open answers with a
					// close at once.
					Assertion.melsabexAssert(fConnectedTo == null);
					fConnectedTo = message.getSourceAddress();

					lock (this)
					{
						if (fState != kOpen)
						{
							sendCloseMessage();
							return ;
						}
					}
				}
			}
			else if (message is MessageUndeliverableMessage)
			{
			    // fail the server on close
			    close();
			}
			else
			{
			    // Any other message type is rejected with UnexpectedMessageError.
			    throw new UnexpectedMessageError(message);
			}
		}

		/// <summary>
		/// By default the handler is told only when it implements IMessagePipeNotification.
		/// Subclasses override this hook to add their own reaction.
		/// </summary>
		protected internal virtual void  onPipeClosed()
		{
			if (fMethodHandler is IMessagePipeNotification)
				((IMessagePipeNotification) fMethodHandler).pipeClosed();
		}
		
        override public System.String ToString()
        {
            System.String retval = "Local Address: " + getAddress();
            if (fConnectedTo != null)
            {
                retval = retval + ", Remote Address: " + fConnectedTo.ToString();
            }
            return retval;
        }

		/* created, this means this is a client endpoint */
		internal const int kCreated = 1;
		
		/* the publisher interface has been defined and would accept
		   communications through it */
		internal const int kOpen = 2;
		
		/* The connection has been closed at this end, but
		   communications have not ended */
		internal const int kClosing = 3;
		
		/* The connection has been closed at this end */
		internal const int kClosed = 4;
		
		/// <summary>
		/// The state starts at kCreated, and only initialize moves it to kOpen.
		/// </summary>
		internal int fState = kCreated;
		internal Address fConnectedTo;
		
		private Object fPublisherInterface;
		
        internal IMessagePipeData fMethodHandler;
        
        private bool fTraceMessages;
        
		internal int fInterfaceVersion;
		internal bool fCompressed;
		
		/// <summary>
		/// Both counters start at 0, so the first call sent and the first call expected carry the
		/// same number.
		/// </summary>
		private short fWriteSequenceNumber = 0;
		private short fReadSequenceNumber = 0;
		
        private LinkedListGlue fOutOfSequenceList;
		static private Module sModule = new Module("AAsyncMessagePipeEndpoint");
    }
}
