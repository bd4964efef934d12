/*
 * Receiving end of a sink link. The sink is itself a message service that answers startPublishing
 * and stopPublishing. It hands each publisher the address of a second mailbox, MessageHandler, and
 * the publisher sends its data calls there. On start, the control channel supplies the
 * IMessageSink object for that publisher, stored by publisher address. Each data call reaching
 * MessageHandler is looked up by its source address and invoked on that object. When a post office
 * is removed, every publisher on it is stopped.
 */
namespace com.melsabex.isengard.messageprimitives.sink {
public class MessageSink : melsabex.isengard.messageprimitives.service.MessageService, IMessageSinkService, melsabex.isengard.messageprimitives.service.IMessageService, melsabex.isengard.postoffice.IPostOfficeNotification {
	private static readonly melsabex.util.feedback.Module sModule = new melsabex.util.feedback.Module("MessageSink");
	private System.Type fSinkInterface;
	private melsabex.dotnetglue.java.util.HashMapGlue fPublishers;
	private MessageHandler fMessageHandler;
	private ISinkNotification fControlChannel;
	public MessageSink(melsabex.isengard.postoffice.PostOffice po, System.Type sinkInterface, ISinkNotification controlChannel) : base(po) {
		// The service interface is IMessageSinkService with this object as handler, so remote
		// startPublishing and stopPublishing calls land on the methods below.
		base.initialize(typeof(IMessageSinkService), this);
		initialize(sinkInterface, controlChannel);
	}
	public MessageSink(melsabex.isengard.postoffice.PostOffice po, System.Type sinkInterface) : base(po) {
		base.initialize(typeof(IMessageSinkService), this);
		// This form requires the concrete class to implement ISinkNotification. A failed cast is
		// logged and rethrown as an error.
		try { initialize(sinkInterface, (ISinkNotification) this); } catch (System.InvalidCastException e) {
			this.getFeedbackChannel().error(sModule, "The class " + this.GetType() + " must implement the interface ISinkNotification");
			throw new melsabex.util.exception.UnexpectedExceptionError(e);
		}
	}
	private void initialize(System.Type sinkInterface, ISinkNotification controlChannel) {
		melsabex.isengard.messageprimitives.InterfaceValidationUtilities.validateInterface(sinkInterface, typeof(IMessageSink));
		fSinkInterface = sinkInterface;
		fControlChannel = controlChannel;
		fPublishers = new melsabex.dotnetglue.java.util.HashMapGlue();
		fMessageHandler = new MessageHandler(this, getPostOffice());
		// Subscribes to post office events so postOfficeRemoved can drop publishers; close cancels
		// the subscription.
		receivePostOfficeNotification(this);
	}
	private void handleIncomingData(melsabex.isengard.messageprimitives.MethodCallMessage message) {
		// Data from an address that never called startPublishing finds no sink and fails the
		// assertion.
		IMessageSink sink = (IMessageSink) fPublishers.getValue(message.getSourceAddress());
		melsabex.wilyassert.Assertion.melsabexAssert(sink != null);
		// Exceptions from the sink are logged rather than returned, because data calls get no
		// reply.
		try { melsabex.isengard.messageprimitives.MethodCallUtilities.callInterface(sink, message); } catch (System.Exception e) {
			getFeedbackChannel().error(sModule, "Caught exception while handling sink message.", e);
		}
	}
	/// <summary>
	/// Returns the MessageHandler address, not this service's own address, so data and control
	/// traffic arrive at different mailboxes.
	/// </summary>
	public melsabex.isengard.postoffice.Address startPublishing(melsabex.isengard.postoffice.Address fromAddress) {
		IMessageSink publisher = fControlChannel.sinkPublisherStarted(fromAddress);
		fPublishers.put(fromAddress, publisher);
		return fMessageHandler.getAddress();
	}
	public void stopPublishing(melsabex.isengard.postoffice.Address fromAddress) {
		fControlChannel.sinkPublisherStopped(fromAddress);
		fPublishers.remove(fromAddress);
	}
	public virtual System.Type getSinkClass() {
		return fSinkInterface;
	}
	/// <summary>
	/// fMessageHandler doubles as a closed flag. The first close shuts both mailboxes and nulls it,
	/// so later calls only cancel the notification again.
	/// </summary>
	public override void close() {
		cancelPostOfficeNotification(this);
		if (fMessageHandler != null) {
			base.close();
			fMessageHandler.close();
			fMessageHandler = null;
		}
	}
	/// <summary>
	/// The mailbox publishers send data to. It forwards method-call messages to the enclosing sink
	/// and logs anything else.
	/// </summary>
	private class MessageHandler : melsabex.isengard.postoffice.Mailbox {
		public MessageHandler(MessageSink enclosingInstance, melsabex.isengard.postoffice.PostOffice po) : base(po) {
			InitBlock(enclosingInstance);
		}
		private void  InitBlock(MessageSink enclosingInstance) {
			this.enclosingInstance = enclosingInstance;
		}
		
		override public void  receiveMessage(melsabex.isengard.message.AMessage message) {
			if (message is melsabex.isengard.messageprimitives.MethodCallMessage) {
				Enclosing_Instance.handleIncomingData((melsabex.isengard.messageprimitives.MethodCallMessage) message);
			}
			else getFeedbackChannel().error(sModule, "Processing unexpected message: " + message);
		}
		private MessageSink enclosingInstance;
		public MessageSink Enclosing_Instance {
			get {
				return enclosingInstance;
			}
			
		}
	}
	public void postOfficeAdded(melsabex.isengard.postoffice.PostOfficeSpecifier postOffice) {
	}
	public void postOfficeRemoved(melsabex.isengard.postoffice.PostOfficeSpecifier postOffice) {
		// Matching addresses are collected first and stopped afterwards, because stopPublishing
		// removes entries from fPublishers and would change the map while its keys are being
		// iterated.
		melsabex.dotnetglue.java.util.LinkedListGlue removePublisher = new melsabex.dotnetglue.java.util.LinkedListGlue();
		melsabex.dotnetglue.java.util.IteratorGlue addrIter = fPublishers.keySet().iterator();
		while (addrIter.hasNext()) {
			melsabex.isengard.postoffice.Address addr = (melsabex.isengard.postoffice.Address) addrIter.next();
			// Example: publishers on post offices A, B and A, with A removed, leave only B's
			// publisher, and the control channel hears two stops.
			if (addr.getPostOffice().Equals(postOffice)) {
				removePublisher.add(addr);
			}
		}
		while (!removePublisher.isEmpty()) {
			melsabex.isengard.postoffice.Address nextAddr=(melsabex.isengard.postoffice.Address) removePublisher.removeFirst();
			stopPublishing(nextAddr);
		}
	}
	/// <summary>
	/// Looks up the sink's control interface at sinkAddress through the service factory.
	/// MessageSinkClient uses it to start and stop publishing.
	/// </summary>
	public static IMessageSinkService getInterface(melsabex.isengard.postoffice.PostOffice po, melsabex.isengard.postoffice.Address sinkAddress) {
		return (IMessageSinkService) melsabex.isengard.messageprimitives.service.MessageServiceFactory.getService(po, typeof(IMessageSinkService), sinkAddress);
	}
}
}
