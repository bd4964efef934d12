/*
 * Base mailbox for clients that talk to one remote service address and receive its replies
 * asynchronously. The constructor stores the address and runs the access check at once, so
 * construction fails with IllegalServiceAccessException when the local hub may not reach the
 * service. Each request is stamped with this client's sequence number and sent low-latency. Every
 * incoming message is handed to the subclass through receiveReply.
 */
namespace com.melsabex.isengard.messageprimitives.service {
public abstract class AAsyncMessageServiceClient : melsabex.isengard.postoffice.Mailbox {
	private static melsabex.util.feedback.Module sModule = new melsabex.util.feedback.Module("AAsyncMessageServiceClient");
	private short fSequenceNumber;
	private melsabex.isengard.postoffice.Address fServiceAddress;
	public AAsyncMessageServiceClient(melsabex.isengard.postoffice.PostOffice po, melsabex.isengard.postoffice.Address serviceAddress) : base(po) {
		setServiceAddress(serviceAddress);
	}
	public virtual void setServiceAddress(melsabex.isengard.postoffice.Address address) {
		// A null address keeps the current one, but the permission check still runs.
		if (address != null) {
			closeOnPODisconnect(address.getPostOffice());
			fServiceAddress = address;
		}
		checkPermissions();
	}
	/// <summary>
	/// Access is allowed if the local hub name starts with "Server", if the address's first group
	/// is "*", or if the hub name starts with any listed group. A null group list denies access.
	/// </summary>
	private void checkPermissions() {
		if (getPostOffice().getPostOfficeHub().getHubName().StartsWith("Server")) {
			return;
		}
		string[] groups=fServiceAddress.getGroupAccess();
		if (groups!=null) {
			if (groups[0].Equals("*")) {
				return;
			}
			for (int i=0; i<groups.Length; i++) {
				if (getPostOffice().getPostOfficeHub().getHubName().StartsWith(groups[i])) {
					return; }}}
					getFeedbackChannel().warn(sModule, "Illegal Service Access attempted to remote service at address " + fServiceAddress);
					throw new IllegalServiceAccessException("Illegal Service Access");
					}
					public virtual melsabex.isengard.postoffice.Address getServiceAddress() {
					return fServiceAddress;
		}
		public virtual short sendRequestAsync(melsabex.isengard.message.AMessage message) {
			message.setSequenceNumber(fSequenceNumber);
			message.setLowLatency();
			sendMessage(message, fServiceAddress);
			// Returns the number stamped on this request and then advances it. As a short it wraps
			// from 32767 to -32768.
			return fSequenceNumber++;
		}
		override public void  receiveMessage(melsabex.isengard.message.AMessage message) {
			receiveReply(message);
		}
		protected internal abstract  void  receiveReply(melsabex.isengard.message.AMessage reply);
	}
}
