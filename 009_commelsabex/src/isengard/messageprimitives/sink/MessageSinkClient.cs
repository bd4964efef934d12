/*
 * Publishing side of a sink. startPublishing registers this mailbox with the remote sink, keeps
 * the data address it returns, and builds a proxy of the sink interface. Each call on that proxy
 * becomes a one-way method-call message to the data address. getPublisher returns null until
 * startPublishing has run. close tells the sink to stop before closing the mailbox.
 */
namespace com.melsabex.isengard.messageprimitives.sink {
public class MessageSinkClient : melsabex.isengard.postoffice.Mailbox, melsabex.dotnetglue.java.lang.reflect.InvocationHandlerGlue {
	private static melsabex.util.feedback.Module sModule = new melsabex.util.feedback.Module("MessageSinkClient");
	private System.Type fSinkInterface;
	private int fInterfaceVersion;
	private melsabex.isengard.postoffice.Address fSinkAddress;
	private melsabex.isengard.postoffice.Address fSinkPublishingAddress;
	private object fProxy;
	public MessageSinkClient(melsabex.isengard.postoffice.PostOffice po, System.Type sinkInterface, melsabex.isengard.postoffice.Address sinkAddress) : base(po) {
		fSinkInterface = sinkInterface;
		fSinkAddress = sinkAddress;
	}
	/// <summary>
	/// Lets subclasses set the sink address after construction.
	/// </summary>
	protected internal virtual void setServiceAddress(melsabex.isengard.postoffice.Address sinkAddress) {
		fSinkAddress=sinkAddress;
	}
	public virtual void startPublishing() {
		IMessageSinkService sink = MessageSink.getInterface(getPostOffice(), fSinkAddress);
		fSinkPublishingAddress = sink.startPublishing(getAddress());
		fInterfaceVersion = melsabex.isengard.messageprimitives.InterfaceUtilities.getInterfaceVersion(fSinkInterface);
		fProxy = melsabex.dotnetglue.java.lang.reflect.ProxyGlue.newProxyInstance(melsabex.dotnetglue.java.lang.ClassGlue.getClassLoader(fSinkInterface), new System.Type[] {fSinkInterface}, this);
	}
	public virtual object getPublisher() {
		return fProxy;
	}
	/// <summary>
	/// No messages are expected, since data only flows outward. Any arrival is logged with a fresh
	/// exception so its stack is recorded.
	/// </summary>
	override public void  receiveMessage(melsabex.isengard.message.AMessage message) {
		getFeedbackChannel().error( sModule, "Should not have received message " + message, new System.Exception());
	}
	public virtual object invoke(object proxy, System.Reflection.MethodInfo method, object[] args) {
		melsabex.isengard.messageprimitives.MethodCallMessage methodCall;
		methodCall = new melsabex.isengard.messageprimitives.MethodCallMessage(method, fInterfaceVersion, args);
		sendMessage(methodCall, fSinkPublishingAddress);
		// Calls never wait for a reply, so every proxy method returns null.
		return null;
	}
	public override void close() {
		// Any failure to reach the sink is swallowed, and the finally block still closes the
		// mailbox.
		IMessageSinkService sinkInterface = MessageSink.getInterface(getPostOffice(), fSinkAddress);
		try {
			sinkInterface.stopPublishing(getAddress());
		}
		catch (System.Exception) {
		}
		finally  {
			base.close();
		}
	}
}
}
