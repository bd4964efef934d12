/*
 * Turns the asynchronous pipe into a blocking reader. Method calls are stored in a synchronized
 * list instead of being run, and nextPipeData, readAllPipeData and readAllPipeDataAndClose take
 * them out in arrival order. EndOfStreamException is raised once the pipe is closed and the list
 * is empty.
 */
using com.melsabex.dotnetglue.java.util;
using com.melsabex.EDU.oswego.cs.dl.util.concurrent;
using com.melsabex.isengard.message;
using com.melsabex.isengard.postoffice;
using com.melsabex.util.exception;

namespace com.melsabex.isengard.messageprimitives.pipe
{
    /// <summary>
    /// Pull-style endpoint. Incoming calls are queued for nextPipeData instead of being dispatched.
    /// Every received message releases the semaphore once, and so does every close, so a blocked
    /// reader wakes.
    /// </summary>
    public class MessagePipeEndpoint:AAsyncMessagePipeEndpoint, IMessagePipeData, IRawMessagePipeData, IRawMethodHandler
	{
		public MessagePipeEndpoint()
		{
		}
	
		/// <summary>
		/// This uses the base constructor that makes this object its own handler. The semaphore
		/// starts at zero, so the first read blocks until a message or a close releases it.
		/// </summary>
		public MessagePipeEndpoint(PostOffice po, System.Type shapeClass):base(po, shapeClass)
		{
			fBlockingHelper = new Semaphore(0);
		}
		
		public virtual MethodCallMessage nextPipeData()
		{
		    // Each pass waits for one permit. A permit that arrives with nothing queued, such as
		    // one released by a control message or a close, ends the loop only once isClosed is
		    // true.
		    do
		    {
		        blockWaitingForMessage();
		        if (fIncomingData.size() > 0)
		        {
		            return (MethodCallMessage)fIncomingData.remove(0);
		        }
		    } while (!isClosed());
		    throw new System.IO.EndOfStreamException();
		}
		
		private void blockWaitingForMessage()
		{
			try
			{
				fBlockingHelper.acquire();
			}
			catch (System.Threading.ThreadInterruptedException e)
			{
				throw new UnexpectedExceptionError(e); 
			}			
		}

		/// <summary>
		/// Blocks until the pipe closes and everything queued has been read. The end-of-stream
		/// exception is the normal way out of the loop.
		/// </summary>
		public virtual ListGlue readAllPipeData()
		{
			LinkedListGlue retval = new LinkedListGlue();
			
			try
			{
				while (true)
				{
					retval.add(nextPipeData());
				}
			}
			catch (System.IO.EndOfStreamException)
			{
				return retval;
			}
		}
		
		public virtual ListGlue readAllPipeDataAndClose()
		{
			ListGlue retval = readAllPipeData();
			close();
			return retval;
		}
		
		public override bool isOpen()
		{
		    // Queued data keeps the endpoint reporting open, so readers drain the list before they
		    // see end of stream.
		    if (fIncomingData.size() != 0)
		    {
		        return true;
		    }
		    
		    return base.isOpen();
		}
		
        public override bool isClosed()
		{
		    return !isOpen();
		}	

        public override void receiveMessage(AMessage message)
        {
            // Method calls are intercepted here, before the base would run them. The finally
            // releases a permit even when the base throws.
            try
            {	
                if (message is MethodCallMessage)
                {
                    fIncomingData.add(message);
                }
                else
                {
                    base.receiveMessage(message);
                }
            }
            finally
            {
                fBlockingHelper.release();
            }

        }

        protected internal override void onPipeClosed()
        {
            base.onPipeClosed();
            // Releases a reader blocked in nextPipeData so that it can notice the close.
            fBlockingHelper.release();
        }

        public virtual object rawMethodHandler(System.Reflection.MethodInfo method, int interfaceVersion, object[] params_Renamed)
		{
			// this won't happen.
			com.melsabex.wilyassert.Assertion.melsabexAssert(false);
			// receiveMessage queues every method call before the base could dispatch it, so this
			// handler is never reached.
			return null;
		}		

		private Semaphore fBlockingHelper;
		private ListGlue fIncomingData = CollectionsGlue.synchronizedList(new LinkedListGlue());
	}
}
