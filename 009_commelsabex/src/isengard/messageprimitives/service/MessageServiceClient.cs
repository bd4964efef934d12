/*
 * Synchronous client for a remote service. proxyInterface hands out a proxy for the service
 * interface, and each proxy call goes through invoke, which builds a call message and blocks in
 * sendRequest until receiveReply stores an answer or the wait runs out. The reply slot and the
 * notified flag are shared between the calling thread and the delivering thread. They are guarded
 * by locking this, with wait and notify on the same object. A separate lock lets only one
 * invocation per client be in flight at a time.
 */
namespace com.melsabex.isengard.messageprimitives.service {
public class MessageServiceClient : AAsyncMessageServiceClient, melsabex.dotnetglue.java.lang.reflect.InvocationHandlerGlue {
	private static melsabex.util.feedback.Module sModule;
	static MessageServiceClient() {
		sModule = new melsabex.util.feedback.Module("MessageServiceClient");
		// A missing, unparsable, zero or negative value for "melsabex.MessageReplyTimeOut" falls
		// back to the default.
		long replyTimeoutValue = 0;
		try {
			string timeout = melsabex.dotnetglue.java.lang.SystemGlue.getProperty("melsabex.MessageReplyTimeOut");
			if (timeout != null) {
				replyTimeoutValue = melsabex.dotnetglue.java.lang.LongGlue.parseLong(timeout);
			}
		}
		catch (System.Exception) {
		}
		if (replyTimeoutValue > 0) {
			sReplyTimeout=replyTimeoutValue;
		}
		else {
			sReplyTimeout = kDefaultTimeoutValue;
		}
	}

	/// <summary>
	/// Default reply wait in milliseconds: 600000 ms, which is ten minutes.
	/// </summary>
	public const long kDefaultTimeoutValue = 600000;
	
	/// <summary>
	/// Shared by all instances and set once by the static constructor. Constructors that take no
	/// explicit timeout use it.
	/// </summary>
	private static long sReplyTimeout;
	private melsabex.isengard.message.AMessage fReplyMessage;
	private System.Type fInterface;
	private int fInterfaceVersion = 0;
	private bool fCompressed;
	/// <summary>
	/// Wait per pass in milliseconds, used only when no reply-timeout strategy is supplied.
	/// </summary>
	private long fTimeout;
	/// <summary>
	/// Raised by receiveReply and cleared by the waiter, so a wakeup is noticed even when the
	/// stored reply is null.
	/// </summary>
	private bool fIsNotified=false;
	/// <summary>
	/// When present, it is asked for each wait length. A negative value ends the call with a
	/// timeout, and an expired wait restarts the clock instead of failing.
	/// </summary>
	private IMessageReplyTimeout fReplyTimeout = null;
	private object fInvocationLock=new object();
	
	public MessageServiceClient(melsabex.isengard.postoffice.PostOffice po, System.Type clazz, melsabex.isengard.postoffice.Address serviceAddress) : this(po, clazz, serviceAddress, sReplyTimeout, null) {
	}
	public MessageServiceClient(melsabex.isengard.postoffice.PostOffice po, System.Type clazz, melsabex.isengard.postoffice.Address serviceAddress, IMessageReplyTimeout replyTimeout) : this(po, clazz, serviceAddress, sReplyTimeout, replyTimeout) {
	}
	public MessageServiceClient(melsabex.isengard.postoffice.PostOffice po, System.Type clazz, melsabex.isengard.postoffice.Address serviceAddress, long timeout) : this(po, clazz, serviceAddress, timeout, null) {
	}
	private MessageServiceClient(melsabex.isengard.postoffice.PostOffice po, System.Type clazz, melsabex.isengard.postoffice.Address serviceAddress, long timeout, IMessageReplyTimeout replyTimeout) : base(po, serviceAddress) {
		fTimeout = timeout;
		fReplyTimeout = replyTimeout;
		fInterface = clazz;
		// This version is sent with every call message.
		fInterfaceVersion = melsabex.isengard.messageprimitives.InterfaceUtilities.getInterfaceVersion(clazz);
		fCompressed = typeof(melsabex.isengard.messageprimitives.service.IIsengardCompressed).IsAssignableFrom(clazz);
	}
	/// <summary>
	/// Posting an undeliverable notice first wakes any thread blocked in blockOnResponse; that
	/// thread's sendRequest then throws MessageUndeliverableException.
	/// </summary>
	public override void close() {
		receiveReply(new melsabex.isengard.postoffice.MessageUndeliverableMessage());
		base.close();
	}
	public virtual object proxyInterface() {
		// If the service address already carries an invocation handler, that handler is returned
		// and no proxy is built.
		if (getServiceAddress().getInvocationHandler() != null) { return getServiceAddress().getInvocationHandler();}
		System.Type clazz=getInterface();
		object result = melsabex.dotnetglue.java.lang.reflect.ProxyGlue.newProxyInstance(melsabex.dotnetglue.java.lang.ClassGlue.getClassLoader(clazz), new System.Type[] {getInterface()}, this);
		getPostOffice().registerCloseOnWeakReference(this, result);
		return result;
	}
	public System.Type getInterface() {
		return fInterface;
	}
	public virtual object sendRequest(melsabex.isengard.message.AMessage message) {
		short sequenceNumber;
		// The reset and the send happen under the same lock that receiveReply takes, so a reply
		// arriving on another thread cannot be wiped out by the reset.
		lock (this) {
			fReplyMessage=null;
			sequenceNumber=sendRequestAsync(message);
		}
		// False means the waiter was woken with no reply stored.
		if (!blockOnResponse(message)) {
			throw new TimeoutConnectionException(System.String.Format("Service call to host {0} timed out after {1} ms {2} threadname {3}", new object[] {message.getRemoteHost(), System.Convert.ToString(fTimeout), message, melsabex.dotnetglue.java.lang.ThreadGlue.currentThread().getName()}));
		}
		// Checks run in this order: undeliverable notice, checked throwable, unchecked throwable,
		// mismatched sequence number, and finally the normal result.
		if (fReplyMessage is melsabex.isengard.postoffice.MessageUndeliverableMessage) {
			throw new melsabex.isengard.message.MessageUndeliverableException(((melsabex.isengard.postoffice.MessageUndeliverableMessage) fReplyMessage).getReason(), ((melsabex.isengard.postoffice.MessageUndeliverableMessage) fReplyMessage).getException());
		}
		if (fReplyMessage is melsabex.isengard.message.CheckedThrowableMessage) {
			System.Exception theThrowable = ((melsabex.isengard.message.CheckedThrowableMessage) fReplyMessage).getThrowable();
			// Deserialization placeholders become ConnectionException; every other checked
			// throwable is rethrown as it is.
			if (theThrowable is melsabex.isengard.util.io.CannotDeserializePlaceholderException) {
				throw new ConnectionException(theThrowable);
			}
			else {
				throw theThrowable;
			}
		}
		if (fReplyMessage is melsabex.isengard.message.UncheckedThrowableMessage) {
			System.Exception e = ((melsabex.isengard.message.UncheckedThrowableMessage) fReplyMessage).getThrowable();
			System.String error = System.String.Format("Exception: {0} calling method: {1}", new System.Object[]{e, message});
			getFeedbackChannel().error(sModule, error, melsabex.dotnetglue.java.lang.ThrowableGlue.fillInStackTrace(new ConnectionException(e)));
			throw new ConnectionException(e);
		}
		// A reply with a different number, for example 5 while 6 is awaited, is logged and the
		// call returns null instead of a result.
		if (fReplyMessage.getSequenceNumber() != sequenceNumber) {
			getFeedbackChannel().error(sModule, "System running slowly. Received out of sequence reply: " + fReplyMessage);
			return null;
		}
		// The slot is cleared after the result is read.
		object result = ((MethodResultMessage) fReplyMessage).getResult();
		fReplyMessage = null;
		return result;
	}
	private bool blockOnResponse(melsabex.isengard.message.AMessage message) {
		lock (this) {
			// A reply stored before the wait began is taken at once, and the flag set with it is
			// cleared.
			if (fReplyMessage != null) {
				fIsNotified = false; // reset for the next call
				return true;
			}
			try {
				long startTime = melsabex.util.clock.MasterClock.currentTimeMillis();
				
				bool loggedWarning = false;
				while (true) {
					melsabex.isengard.postoffice.PostOffice po = getPostOffice();
					// The post office is checked under its own lock on every pass. A closed post
					// office closes this client and fails the call.
					lock (po) {
						if (po.isClosed()) {
							close ();
							getFeedbackChannel().warn("Waiting on a closed postOffice. Closing the mailbox registered to a dead postoffice...");
							throw new melsabex.isengard.message.MessageUndeliverableException("Waiting on a closed postOffice. Closing the mailbox registered to a dead postoffice...");
						}
					}
					// Example: with no strategy and fTimeout at 600000, each pass waits up to
					// 600000 ms. With a strategy, each pass asks it again.
					long nextTimeout = (fReplyTimeout == null) ? fTimeout : fReplyTimeout.getNextTimeout();
					// A negative timeout skips waiting altogether and leads to the timeout
					// exception below, unless a reply is already in.
					if (nextTimeout >= 0) {
						melsabex.dotnetglue.java.lang.ObjectSyncUtilities.wait(this, nextTimeout);
					}
					if (fIsNotified || fReplyMessage != null) {
						if (loggedWarning) {
							getFeedbackChannel().warn("Got the response for the message " + message + " to address " +
								getAddress() + " service address " + getServiceAddress() + 
								" from thread " + melsabex.dotnetglue.java.lang.ThreadGlue.currentThread().getName());
						}
						fIsNotified = false; // reset for the next call
						break;
					}
					if (nextTimeout < 0) {
						getFeedbackChannel().warn("Not waiting for response for the message " + message + " from address " +
							message.getSourceAddress() + " to service address " + getServiceAddress() + 
							" from thread " + melsabex.dotnetglue.java.lang.ThreadGlue.currentThread().getName());
						close ();
						throw new TimeoutConnectionException(System.String.Format("Service call to host {0} timed out after {1} ms {2} threadname {3}", new object[] {message.getRemoteHost(), System.Convert.ToString(nextTimeout), message, melsabex.dotnetglue.java.lang.ThreadGlue.currentThread().getName()}));
					}
					// A wait can return before its time is up, so expiry is measured from
					// startTime. For example, start 1000, timeout 500 and now 1600 counts as
					// expired. Without a strategy this closes the client and throws; with one, the
					// clock restarts.
					if (melsabex.util.clock.MasterClock.currentTimeMillis() > (startTime + nextTimeout)) {
						if (fReplyTimeout == null) {
							// don't have a exponential backoff timeout.
							getFeedbackChannel().warn("Waited " + nextTimeout + " ms But did not receive the response for the message "
								+ message + " from address " + message.getSourceAddress() + " to service address " +
								getServiceAddress() + " from thread " + melsabex.dotnetglue.java.lang.ThreadGlue.currentThread().getName()
								+ " -- We will not wait any longer");
							close ();
							throw new TimeoutConnectionException(System.String.Format("Service call to host {0} timed out after {1} ms {2} threadname {3}", new object[] {message.getRemoteHost(), System.Convert.ToString(nextTimeout), message, melsabex.dotnetglue.java.lang.ThreadGlue.currentThread().getName()}));
						}
						else {
							startTime = melsabex.util.clock.MasterClock.currentTimeMillis();					
						}
					}
					// Only the first unanswered pass logs, so a long wait produces one warning and
					// one more when the reply finally arrives.
					if (!loggedWarning) {
						loggedWarning = true;
						getFeedbackChannel().warn("Waited " + nextTimeout + " ms But did not receive the response for the message "
							+ message + " from address " + message.getSourceAddress() + " to service address " +
							getServiceAddress() + " from thread " + melsabex.dotnetglue.java.lang.ThreadGlue.currentThread().getName()
							+ " -- We will keep waiting and don't log further messages until we receive the reply or time out");
					}
				}
				// True only when a reply is stored. A wakeup with a null reply gives false, which
				// sendRequest turns into a timeout.
				return fReplyMessage != null;
			}
			catch (System.Threading.ThreadInterruptedException) {
				// An interrupted caller closes the client and reports the call as undeliverable.
				close();
				throw new melsabex.isengard.message.MessageUndeliverableException("Caller thread interrupted");
			}
		}
	}
	/// <summary>
	/// Storing the reply, raising the flag and notifying all happen under the lock the waiter holds
	/// while it checks, so the wakeup cannot fall between the waiter's check and its wait.
	/// </summary>
	override protected internal void  receiveReply(melsabex.isengard.message.AMessage reply) {
		lock (this) {
			fReplyMessage = reply;
			fIsNotified = true;
			melsabex.dotnetglue.java.lang.ObjectSyncUtilities.notify(this);
		}
	}
	public virtual object invoke(object proxy, System.Reflection.MethodInfo method, object[] args) {
		// Serializing calls keeps concurrent proxy calls from overwriting each other's reply slot.
		// The message type follows the compressed marker read in the constructor.
		lock (fInvocationLock) {
			melsabex.isengard.message.AMessage methodCall;
			if (fCompressed) {
				methodCall = new melsabex.isengard.messageprimitives.service.CompressedMessageServiceCallMessage(method, fInterfaceVersion, args);
			}
			else {
				methodCall = new melsabex.isengard.messageprimitives.service.MessageServiceCallMessage(method, fInterfaceVersion, args);
			}
			object result = sendRequest(methodCall);
			return result;
		}
	}
}
}
