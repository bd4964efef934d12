/*
 * Server-side mailbox that turns incoming method-call messages into calls on a handler object and
 * mails the result back to the sender. initialize must run before calls arrive: it checks the
 * interface, installs the handler, and chooses compressed result messages when the interface also
 * implements the compressed marker interface. Each reply carries the request's sequence number so
 * the client can match it. Exceptions from the call are sent back as throwable messages rather
 * than thrown here.
 */
namespace com.melsabex.isengard.messageprimitives.service {
public class MessageService : melsabex.isengard.postoffice.Mailbox {
	public const string kDefaultMessageServiceContext = "/service/";
	public const string kRegistryInterfaceProperty = "Interface";
	private static readonly melsabex.util.feedback.Module sModule = new melsabex.util.feedback.Module("MessageService");
	private System.Type fServiceInterface;
	private bool fCompressed;
	public MessageService(melsabex.isengard.postoffice.PostOffice po) : base(po) {
	}
	public MessageService(melsabex.isengard.postoffice.PostOffice po, int mailbox) : base(po, mailbox) {
	}
	public virtual void initialize(System.Type clazz, IMessageService methodHandler) {
		melsabex.isengard.messageprimitives.InterfaceValidationUtilities.validateInterface(clazz, typeof(IMessageService));
		if (typeof(melsabex.isengard.messageprimitives.service.IIsengardCompressed).IsAssignableFrom(clazz)) {
			fCompressed = true;
		}
		fServiceInterface = clazz;
		setInvocationHandler(methodHandler);
	}
	public virtual System.Type getServiceInterface() {
		return fServiceInterface;
	}
	public virtual MessageServiceInfo getServiceInfo() {
		// Reports this mailbox's address with the fixed description "Unknown" and an empty
		// property map.
		return new MessageServiceInfo(getAddress(), "Unknown", new melsabex.dotnetglue.java.util.HashMapGlue());
	}
	public void allowAllGroupsToAccess() {
		setGroupAccess(melsabex.isengard.postoffice.Address.kAllGroupsHaveAccess);
	}
	/// <summary>
	/// An empty group list is rejected by the parameter check. Otherwise the list is stored on this
	/// service's address, which is where clients read it during their permission check.
	/// </summary>
	public void setGroupAccess(string[] groups) {
		melsabex.isengard.util.parameter.CheckParameter.notEmptyArray("Security Groups", groups);
		getAddress().setGroupAccess(groups);
	}
	private void handleMethodCallMessage(MethodCallMessage request) {
		melsabex.isengard.message.AMessage reply = attemptMethodCall(request);
		// Copying the request's number lets the client compare it against the number it sent and
		// spot stale replies.
		reply.setSequenceNumber(request.getSequenceNumber());
		reply.setLowLatency();
		reply.setHubShouldDirectDeliver(true);
		reply.setDeliverIfClosed(true);
		try {
			// If the caller's mailbox can no longer be reached, the reply is dropped without
			// error.
			sendMessage(reply, request.getSourceAddress());
		}
		catch (melsabex.isengard.message.MessageUndeliverableException) {
		}
	}
	override public void  receiveMessage(melsabex.isengard.message.AMessage message) {
		if (message is MethodCallMessage) handleMethodCallMessage((MethodCallMessage) message);
		else if (!(message is melsabex.isengard.postoffice.MessageUndeliverableMessage)) {
			throw new UnexpectedMessageError(message);
		}
	}
	private melsabex.isengard.message.AMessage attemptMethodCall(MethodCallMessage message) {
		melsabex.isengard.message.AMessage reply;
		try {
			// The result is wrapped in the compressed or plain result type, matching the choice
			// made in initialize.
			object result = MethodCallUtilities.callInterface(getInvocationHandler(), message);
			if (fCompressed) {
				reply = new melsabex.isengard.messageprimitives.CompressedMethodResultMessage(result);
				return reply;
			}
			else {
				reply = new melsabex.isengard.messageprimitives.MethodResultMessage(result);
				return reply;
			}
		}
		catch (System.Reflection.TargetInvocationException e) {
			// This exception means the handler method itself threw, so its base exception goes
			// back to the caller as a checked throwable.
			reply = new melsabex.isengard.message.CheckedThrowableMessage(e.GetBaseException());
			return reply;
		}
		catch (System.Exception e) {
			// System and application exceptions are logged, with the stack only when debug is on,
			// and returned as unchecked throwables. Anything else goes back as checked.
			if (e is System.SystemException || e is System.ApplicationException) {
				System.String error = System.String.Format("Exception: {0} calling method: {1}", new System.Object[]{e, message});
				if (getFeedbackChannel().isDebugEnabled(sModule)) {
					getFeedbackChannel().debug(sModule, error, e);
				}
				else {
					getFeedbackChannel().error(sModule, error);
				}
				reply = new melsabex.isengard.message.UncheckedThrowableMessage(e);
			}
			else {
				reply = new melsabex.isengard.message.CheckedThrowableMessage(e);
			}
			return reply;
		}
	}
}
}
