using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using com.melsabex.EDU.oswego.cs.dl.util.concurrent;
using com.melsabex.isengard.message;
using com.melsabex.isengard.messageprimitives.service;
using com.melsabex.isengard.postofficehub;
using com.melsabex.isengard.registry;
using com.melsabex.util.feedback;

namespace com.melsabex.isengard.postoffice
{
	/// <summary>
	/// A node of the post office system: it owns numbered mailboxes, hands their outgoing
	/// messages to the hub and delivers the messages the hub routes to it. Messages marked
	/// hub-direct-deliver (replies) are delivered in the arriving thread; all others go through
	/// a bounded queue served by the post office's own delivery threads, so a service that
	/// makes a blocking call still receives its reply.
	/// </summary>
	public class PostOffice
	{
		private static readonly Module sModule = new Module("PostOffice");

		/// <summary>Mailbox numbers below this are kept for well-known services.</summary>
		private const int kFirstDynamicMailbox = 100;

		/// <summary>Delivery threads when the creator names none.</summary>
		private const int kDefaultDeliveryThreads = 1;

		/// <summary>Caller of the message being delivered in this thread.</summary>
		[ThreadStatic]
		private static RemoteCallerInfo sRemoteCallerInfo;

		private PostOfficeHub fHub;
		private PostOfficeSpecifier fSpecifier;
		private Dictionary<int, Mailbox> fMailboxes = new Dictionary<int, Mailbox>(); // guard with lock(fMailboxes)
		private int fNextMailboxNumber = kFirstDynamicMailbox;
		private List<IPostOfficeNotification> fNotifications = new List<IPostOfficeNotification>();
		private List<KeyValuePair<WeakReference, Mailbox>> fWeakClosers = new List<KeyValuePair<WeakReference, Mailbox>>();
		private BlockingCollection<DeliveryItem> fIncoming;
		private Thread[] fDeliveryThreads;
		private volatile bool fClosed;
		private QueuedExecutor fOrderedExecutor;
		private Address fRegistryAddress;
		private IRegistryService fRegistry;

		/// <summary>One delivery thread, and the incoming queue size of the hub's default
		/// transport configuration.</summary>
		public PostOffice(PostOfficeHub hub, String postOfficeName) : this(hub, postOfficeName, kDefaultDeliveryThreads, getDefaultIncomingQueueSize(hub))
		{
		}

		private static int getDefaultIncomingQueueSize(PostOfficeHub hub)
		{
			com.melsabex.isengard.api.TransportConfiguration config = hub.getDefaultTransportConfiguration();
			return config != null ? config.getIncomingMessageQueueSize() : com.melsabex.isengard.api.TransportConfiguration.kDefaultIncomingMessageQueueSize;
		}

		/// <summary>Creates the post office and adds it to the hub.</summary>
		/// <param name="deliveryThreads">threads delivering queued messages; one keeps them in order</param>
		/// <param name="incomingQueueSize">queued messages before the hub's senders block</param>
		public PostOffice(PostOfficeHub hub, String postOfficeName, int deliveryThreads, int incomingQueueSize)
		{
			com.melsabex.isengard.util.parameter.CheckParameter.notNull("Post Office Hub", hub);
			fHub = hub;
			fSpecifier = new PostOfficeSpecifier(hub.getHubName(), postOfficeName);
			fIncoming = new BlockingCollection<DeliveryItem>(Math.Max(1, incomingQueueSize));
			fDeliveryThreads = new Thread[Math.Max(1, deliveryThreads)];
			for (int i = 0; i < fDeliveryThreads.Length; i++)
			{
				fDeliveryThreads[i] = new Thread(new ThreadStart(deliveryLoop));
				fDeliveryThreads[i].IsBackground = true;
				fDeliveryThreads[i].Name = fSpecifier + " PO Delivery " + (i + 1);
				fDeliveryThreads[i].Start();
			}
			hub.addLocalPostOffice(this);
		}

		public virtual PostOfficeSpecifier getSpecifier()
		{
			return fSpecifier;
		}

		public virtual PostOfficeHub getPostOfficeHub()
		{
			return fHub;
		}

		public virtual IModuleFeedbackChannel getFeedbackChannel()
		{
			return fHub.getFeedbackChannel();
		}

		public virtual bool isClosed()
		{
			return fClosed;
		}

		public virtual bool isConnectedPO(PostOfficeSpecifier spec)
		{
			return fHub.isConnectedPO(spec);
		}

		/// <summary>
		/// The registry service the hub knows of (the server's, or the hub's cloned copy, which is
		/// then returned itself). Throws ConnectionException while no registry is announced.
		/// </summary>
		public virtual IRegistryService getRegistry()
		{
			Address address = fHub.getRegistryAddress();
			lock (this)
			{
				if (fRegistry == null || !ReferenceEquals(address, fRegistryAddress))
				{
					fRegistry = (IRegistryService) MessageServiceFactory.getService(this, typeof(IRegistryService), address);
					fRegistryAddress = address;
				}
				return fRegistry;
			}
		}

		/// <summary>Caller of the message being handled by the current thread, or null.</summary>
		public static RemoteCallerInfo getRemoteCallerInfo()
		{
			return sRemoteCallerInfo;
		}

		/// <summary>Runs tasks one at a time, in the order given.</summary>
		public virtual Executor getOrderedAsyncExecutor()
		{
			lock (this)
			{
				if (fOrderedExecutor == null)
				{
					fOrderedExecutor = new QueuedExecutor();
				}
				return fOrderedExecutor;
			}
		}

		/// <summary>Runs tasks off the caller's thread, without an order promised.</summary>
		public virtual Executor getUnorderedAsyncExecutor()
		{
			return fHub.getAsyncExecutor();
		}

		/// <summary>Registers a mailbox under the next free number and returns the number.</summary>
		public virtual int createNewMailbox(Mailbox mailbox)
		{
			lock (fMailboxes)
			{
				while (fMailboxes.ContainsKey(fNextMailboxNumber))
				{
					fNextMailboxNumber++;
				}
				int number = fNextMailboxNumber++;
				fMailboxes[number] = mailbox;
				return number;
			}
		}

		/// <summary>Registers a mailbox under a well-known number.</summary>
		/// <exception cref="MailboxInUseException">when the number is taken</exception>
		public virtual void registerNewMailbox(Mailbox mailbox, int mailboxNumber)
		{
			lock (fMailboxes)
			{
				if (fMailboxes.ContainsKey(mailboxNumber))
				{
					throw new MailboxInUseException("Mailbox " + mailboxNumber + " already in use in post office " + fSpecifier);
				}
				fMailboxes[mailboxNumber] = mailbox;
			}
		}

		public virtual void closeMailbox(Mailbox mailbox)
		{
			lock (fMailboxes)
			{
				Mailbox registered;
				if (fMailboxes.TryGetValue(mailbox.getMailboxNumber(), out registered) && registered == mailbox)
				{
					fMailboxes.Remove(mailbox.getMailboxNumber());
				}
			}
		}

		/// <summary>Closes the mailbox once the referent has been garbage collected.</summary>
		public virtual void registerCloseOnWeakReference(Mailbox mailbox, Object referent)
		{
			closeCollected();
			lock (fWeakClosers)
			{
				fWeakClosers.Add(new KeyValuePair<WeakReference, Mailbox>(new WeakReference(referent), mailbox));
			}
		}

		private void closeCollected()
		{
			List<Mailbox> dead = new List<Mailbox>();
			lock (fWeakClosers)
			{
				for (int i = fWeakClosers.Count - 1; i >= 0; i--)
				{
					if (!fWeakClosers[i].Key.IsAlive)
					{
						dead.Add(fWeakClosers[i].Value);
						fWeakClosers.RemoveAt(i);
					}
				}
			}
			foreach (Mailbox mailbox in dead)
			{
				mailbox.close();
			}
		}

		/// <summary>The local mailbox's own address object for an equal address, which carries the
		/// invocation handler; other addresses are returned as given.</summary>
		public virtual Address getCanonicalAddress(Address destination)
		{
			lock (fMailboxes)
			{
				Mailbox mailbox;
				if (destination.getPostOffice().Equals(fSpecifier) && fMailboxes.TryGetValue(destination.getMailboxNumber(), out mailbox))
				{
					return mailbox.getAddress();
				}
			}
			return destination;
		}

		public virtual void addPostOfficeNotification(IPostOfficeNotification notification)
		{
			lock (fNotifications)
			{
				fNotifications.Add(notification);
			}
		}

		public virtual void removePostOfficeNotification(IPostOfficeNotification notification)
		{
			lock (fNotifications)
			{
				fNotifications.Remove(notification);
			}
		}

		/// <summary>Tells the registered notifications that a post office became reachable.</summary>
		public virtual void postOfficeAdded(PostOfficeSpecifier postOffice)
		{
			foreach (IPostOfficeNotification notification in getNotifications())
			{
				try
				{
					notification.postOfficeAdded(postOffice);
				}
				catch (Exception e)
				{
					getFeedbackChannel().error(sModule, "Post office notification failed", e);
				}
			}
		}

		/// <summary>Tells the registered notifications that a post office went away.</summary>
		public virtual void postOfficeRemoved(PostOfficeSpecifier postOffice)
		{
			foreach (IPostOfficeNotification notification in getNotifications())
			{
				try
				{
					notification.postOfficeRemoved(postOffice);
				}
				catch (Exception e)
				{
					getFeedbackChannel().error(sModule, "Post office notification failed", e);
				}
			}
		}

		private IPostOfficeNotification[] getNotifications()
		{
			lock (fNotifications)
			{
				return fNotifications.ToArray();
			}
		}

		/// <summary>Sends a message of one of this post office's mailboxes through the hub.</summary>
		public virtual void handleMessage(AMessage message, Address destination)
		{
			fHub.routeMessage(message, destination);
		}

		/// <summary>Takes a message the hub routed to this post office.</summary>
		public virtual void deliverFromHub(AMessage message, Address destination)
		{
			if (fClosed && !message.isDeliverIfClosed())
			{
				return;
			}
			if (message.getHubShouldDirectDeliver() || fClosed)
			{
				deliver(message, destination);
				return;
			}
			try
			{
				fIncoming.Add(new DeliveryItem(message, destination));
			}
			catch (InvalidOperationException)
			{
				// closed meanwhile: the queue takes no more messages
			}
		}

		private void deliveryLoop()
		{
			try
			{
				foreach (DeliveryItem item in fIncoming.GetConsumingEnumerable())
				{
					deliver(item.fMessage, item.fAddress);
				}
			}
			catch (ThreadInterruptedException)
			{
			}
		}

		private void deliver(AMessage message, Address destination)
		{
			Mailbox mailbox;
			lock (fMailboxes)
			{
				fMailboxes.TryGetValue(destination.getMailboxNumber(), out mailbox);
			}
			if (mailbox == null)
			{
				if (!(message is AControlMessage))
				{
					try
					{
						fHub.routeMessage(new MessageUndeliverableMessage(message, destination, "Mailbox not found", null), message.getSourceAddress());
					}
					catch (Exception e)
					{
						getFeedbackChannel().debug(sModule, "Could not return undeliverable message " + message, e);
					}
				}
				return;
			}
			RemoteCallerInfo previous = sRemoteCallerInfo;
			sRemoteCallerInfo = new RemoteCallerInfo(message.getSourceAddress().getPostOffice(), message.getRemoteHost());
			try
			{
				mailbox.handleMessage(message);
			}
			catch (Exception e)
			{
				getFeedbackChannel().error(sModule, "Mailbox " + mailbox + " failed to handle " + message, e);
			}
			finally
			{
				sRemoteCallerInfo = previous;
			}
		}

		/// <summary>
		/// Closes the post office: removes it from the hub, closes its mailboxes (waking callers
		/// blocked on replies) and stops its delivery threads once the queue is drained.
		/// </summary>
		public virtual void close()
		{
			lock (this)
			{
				if (fClosed)
				{
					return;
				}
				fClosed = true;
			}
			try
			{
				fHub.removePostOffice(this);
			}
			catch (Exception e)
			{
				getFeedbackChannel().debug(sModule, "Removing post office " + fSpecifier + " from its hub failed", e);
			}
			Mailbox[] mailboxes;
			lock (fMailboxes)
			{
				mailboxes = new Mailbox[fMailboxes.Count];
				fMailboxes.Values.CopyTo(mailboxes, 0);
			}
			foreach (Mailbox mailbox in mailboxes)
			{
				try
				{
					mailbox.close();
				}
				catch (Exception e)
				{
					getFeedbackChannel().debug(sModule, "Closing mailbox " + mailbox + " failed", e);
				}
			}
			fIncoming.CompleteAdding();
			if (fOrderedExecutor != null)
			{
				fOrderedExecutor.shutdownAfterProcessingCurrentlyQueuedTasks();
			}
		}

		public override String ToString()
		{
			return fSpecifier.ToString();
		}
	}
}
