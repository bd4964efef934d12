using System;
using com.melsabex.isengard.message;

namespace com.melsabex.isengard.postoffice
{
		
		
	/// <summary> A mailbox is an endpoint for sending and receiving messages with a post-office.
	/// Each post-office can contain multiple mailboxes. Services receive and send
	/// messages through their mailbox. All messages through mailboxes are
	/// sent through the post office and over the entire system of post-offices.
	/// The way this is specified is through the Message. ACommand and AEvent
	/// are the two types of messages used.
	/// 
	/// You may also set and get an generic object invocationHandler for this address
	/// which can provide hooks for controlling invocation of all services on this mailbox.
	/// </summary>
	public abstract class Mailbox
	{
		private const bool sDebugMode = false;
		

		/* Mailbox states */
		private const int kOpen = 1;
		private const int kClosing = 2;
		private const int kClosed = 3;
		
		/// <summary> The Post Office the mailbox is associated with.
		/// </summary>
		private PostOffice fPostOffice;
		
		/// <summary> A flag for indicating that the service owning this mailbox is a system
		/// services. A system service allows for otherwise inaccessible messages to get
		/// sent to it and require increased security awareness when listening for them.
		/// </summary>
		private bool fIsSystemService;
		
		/// <summary> A cache of the creation stack for debug information only.</summary>
		private System.Exception fStackTraceOnCreation;
		
		/// <summary> The address of this mailbox</summary>
		private Address fAddress;
		
		/// <summary>Closes the mailbox automatically on this Post Office Specifier's
		/// Post Office Disconnect. </summary>
		private PostOfficeSpecifier fCloseOnDisconnect;
		
		/// <summary>The tracker for the Post Office disconnect creates a
		/// specific internal tracker that is attached to the post office
		/// notification mechanism.
		/// </summary>
		private POTracker fPOTracker;
		
		/// <summary> The state of the mailbox. States of the mailbox are:
		/// 	<ol><li>open</li>
		/// 		<li>closing</li>
		/// 		<li>closed</li></ol>
		/// </summary>
		private int fState = kOpen;
		
		/// <summary> Creates a new Mailbox associated with the passed in post-office using
		/// the given mailbox number and registers it with the post-office.
		/// </summary>
		public Mailbox(PostOffice po, int mailboxNumber)
		{
			fPostOffice = po;
			// The address has to exist before the post office is given the mailbox, because the
			// registration may read it.
			initialize(mailboxNumber);
			fPostOffice.registerNewMailbox(this, mailboxNumber);
		}
		
		/// <summary> Creates a new Mailbox associated with the passed in post-office and
		/// assigns it an unused mailbox number. Currently unused mailbox numbers
		/// are retrieved sequentially from the post-office where the mailbox
		/// is being created.
		/// </summary>
		public Mailbox(PostOffice po)
		{
			// Only this constructor checks for null; the numbered one fails on the first use of
			// the post office instead.
			com.melsabex.isengard.util.parameter.CheckParameter.notNull("Post Office", po);
			fPostOffice = po;
			// The post office assigns the number before the address exists, so the mailbox is
			// registered during the call while getAddress still returns null.
			int mailboxNum = fPostOffice.createNewMailbox(this);
			initialize(mailboxNum);
		}
		
		/// <summary> Creates a mailbox for deserialization purposes. </summary>
		public Mailbox()
		{
			// A mailbox built this way has no post office and no address; sending, closing or
			// printing it fails until both are set.
			fPostOffice = null;
		}
		
		/// <summary>Complete the initialization of a mailbox using the given mailbox number
		/// and the currently associated post office.
		/// </summary>
		private void  initialize(int mailboxNum)
		{
			fIsSystemService = false;
			fAddress = new Address(fPostOffice.getSpecifier(), mailboxNum);
		}
		
		/// <summary> Associates an invocation handler with the this mailbox which controls
		/// all message handling on the Mailbox.
		/// </summary>
		public void  setInvocationHandler(System.Object invocationHandler)
		{
			fAddress.setInvocationHandler(invocationHandler);
		}
		
		/// <summary> Provides the invocationHandler associated with this mailbox or null if none has been set.</summary>
		public System.Object getInvocationHandler()
		{
			return fAddress.getInvocationHandler();
		}
		
		
		/// <summary> Called by handleMessage to pass the messages delivered to this
		/// mailbox to the service attached to the mailbox.
		/// </summary>
		public abstract void  receiveMessage(AMessage message);
		
		/// <summary> Return the address of this mailbox</summary>
		public Address getAddress()
		{
			return fAddress;
		}
		
		/// <summary> For debugging only.</summary>
		public void  dumpCreationStack()
		{
			if (fStackTraceOnCreation != null)
			{
				System.Console.Out.WriteLine("Mailbox Creation Stack Trace for: " + this);
				SupportClass.WriteStackTrace(fStackTraceOnCreation, System.Console.Error);
				System.Console.Out.WriteLine("\n");
			}
		}
		
		/// <summary> An explicit close of the mailbox causes all the messages
		/// sent by and being sent to the mailbox to automatically get flushed
		/// and the mailbox to be disposed of appropriately.
		/// </summary>
		public virtual void  close()
		{
			// Only the move out of the open state is locked, so exactly one caller goes on to
			// close; later calls, including one made again from the disconnect tracker, return at
			// once.
			lock (this)
			{
				if (fState != kOpen)
				{
					return ;
				}
				else
				{
					fState = kClosing;
				}
			}
			
			fPostOffice.closeMailbox(this);
			if (fPOTracker != null)
			{
				cancelPostOfficeNotification(fPOTracker);
			}
			// This write happens outside the lock; between the two changes the state is closing,
			// and handleMessage still delivers during that time.
			fState = kClosed;
		}
		
		/// <summary> Close the mailbox on disconnect of the specified PostOfficeSpecifier. This
		/// allows for proper shutdown and cleanup of a mailbox that is only associated
		/// with another post office through a service.
		/// 
		/// Since such a mailbox is only associates module communication to/from the remote
		/// post office, when it is closed all such module to module communications
		/// will be closed.  This is suitable for mailbox's opened on behalf of
		/// signaling modules.
		/// </summary>
		/// <param name="spec">the Post Office Specifier to close this mailboxes on</param>
		/// <since>3.4.0</since>
		public virtual void  closeOnPODisconnect(PostOfficeSpecifier spec)
		{
			// Calling this a second time replaces the tracker reference without unregistering the
			// first one, which stays attached to the post office.
			fCloseOnDisconnect = spec;
			fPOTracker = new POTracker(this);
			receivePostOfficeNotification(fPOTracker);
			
			// Close automatically if the close on disconnect is already not connected.
			if (!fPostOffice.isConnectedPO(spec))
			{
				// The tracker is registered first, so a disconnect that falls between registration
				// and this check still closes the mailbox, and close runs at most once.
				close();
			}
		}
		
		/// <summary>Specifies whether the mailbox owner is responsible for providing
		/// system services. This means the mailbox service is definitely providing
		/// a core function to the application, and will set mechanism in place
		/// to prevent headaches.
		/// </summary>
		/// <param name="isSystemService">boolean specifying whether the owner is providing a system service or not.</param>
		public void  setIsSystemService(bool isSystemService)
		{
			fIsSystemService = isSystemService;
		}
		
		/// <returns>boolean specifying whether this mailbox is used to provide a system service.</returns>
		public bool getIsSystemService()
		{
			return fIsSystemService;
		}
		
		/// <summary>
		/// Registers the handler for post office notifications with the post office.
		/// </summary>
		public void  receivePostOfficeNotification(IPostOfficeNotification handler)
		{
			fPostOffice.addPostOfficeNotification(handler);
		}
		
		public void  cancelPostOfficeNotification(IPostOfficeNotification handler)
		{
			fPostOffice.removePostOfficeNotification(handler);
		}
		
		
		/// <summary> Sends a message to the destination address specified. This
		/// message may be received by other modules in the system or by
		/// the system itself.
		/// 
		/// Modules should only be accessing the mailbox to send messages.
		/// 
		/// This method should only throw a MessageUndeliverableException when
		/// the mailbox is closed. All message pathing exceptions should
		/// happen through a post office undeliverable message.
		/// </summary>
		/// <param name="message">the message to be sent</param>
		/// <param name="destination">the address that is the destination of the message send
		/// </param>
		/// <exception cref=""> MessageUndeliverableException </exception>
		public void  sendMessage(AMessage message, Address destination)
		{
			if (!fPostOffice.isClosed())
			{
				// A closing or closed mailbox can still send messages marked deliver-if-closed,
				// but only while the post office itself is open.
				if (fState == kOpen || message.isDeliverIfClosed())
				{
					// The source address is written into the passed message, so the caller's
					// message object is changed by sending it.
					message.setSourceAddress(getAddress());
					fPostOffice.handleMessage(message, destination);
					return ;
				}
			}
			
			// Post office closed or mailbox closed
			throw new MessageUndeliverableException("Outgoing mailbox is closed. Message cannot be sent");
		}
		
		/// <summary> Return the unique (within a post-office) mailbox number for this
		/// mailbox
		/// </summary>
		public int getMailboxNumber()
		{
			return fAddress.getMailboxNumber();
		}
		
		public PostOffice getPostOffice()
		{
			return fPostOffice;
		}
		
		/// <summary> Handles the message unless the mailbox is closed. This method is
		/// invoked by the Post Office. This is called in whatever thread the post
		/// office dispatches the message to this destination mailbox.
		/// </summary>
		/// <param name="message">the message to be handled</param>
		internal void  handleMessage(AMessage message)
		{
			// Delivery stops only once the state is closed; messages keep arriving while it is
			// closing.
			if (fState != kClosed)
			{
				receiveMessage(message);
			}
		}
		
		/// <summary> Return the IModuleFeedbackChannel for the message being handled in
		/// the mailbox
		/// </summary>
		protected internal virtual com.melsabex.util.feedback.IModuleFeedbackChannel getFeedbackChannel()
		{
			return fPostOffice.getPostOfficeHub().getFeedbackChannel();
		}
		
		/// <summary> Renders a nice representation for this mailbox.
		/// The rendering is in the form of postOfficeSpecifier + ":" + mailboxnumber
		/// </summary>
		public override System.String ToString()
		{
			return fPostOffice.getSpecifier() + ":" + getMailboxNumber();
		}

		/// <summary>
		/// An internal utility class to manage the closure of a Mailbox using a PostOffice Disconnect.
		/// </summary>
		private class POTracker : IPostOfficeNotification
		{
			public POTracker(Mailbox enclosingInstance)
			{
				InitBlock(enclosingInstance);
			}
			private void  InitBlock(Mailbox enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			private Mailbox enclosingInstance;
			public Mailbox Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			
			public virtual void  postOfficeAdded(PostOfficeSpecifier postOffice)
			{
			}
			
			public virtual void  postOfficeRemoved(PostOfficeSpecifier postOffice)
			{
				// Only the disconnect of the chosen specifier closes the mailbox; adding a post
				// office is ignored.
				if (postOffice.Equals(Enclosing_Instance.fCloseOnDisconnect))
				{
					Enclosing_Instance.close();
				}
			}
			
		}
	}
}
