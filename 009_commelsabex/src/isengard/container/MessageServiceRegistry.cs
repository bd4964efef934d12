namespace com.melsabex.isengard.container
{
	using IMessageService = com.melsabex.isengard.messageprimitives.service.IMessageService;
	using MessageServiceInfo = com.melsabex.isengard.messageprimitives.service.MessageServiceInfo;
	using RegisteredMessageService = com.melsabex.isengard.messageprimitives.service.RegisteredMessageService;
	using PostOffice = com.melsabex.isengard.postoffice.PostOffice;
	using ArrayListGlue = com.melsabex.dotnetglue.java.util.ArrayListGlue;
	using CollectionGlue = com.melsabex.dotnetglue.java.util.CollectionGlue;
	using IteratorGlue = com.melsabex.dotnetglue.java.util.IteratorGlue;
	using ListGlue = com.melsabex.dotnetglue.java.util.ListGlue;
	using IModuleFeedbackChannel = com.melsabex.util.feedback.IModuleFeedbackChannel;



	/// <summary>
	/// Keeps every service registration across post office connections and registers each one again
	/// whenever a new connection is noticed.
	/// </summary>
	public class MessageServiceRegistry
	{
		private class MessageServiceReference : IMessageServiceReference
		{
			private void InitBlock(MessageServiceRegistry enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			private MessageServiceRegistry enclosingInstance;
			public MessageServiceRegistry Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
			}

			internal MessageServiceRegistration fRegistration;

			internal RegisteredMessageService fRegisteredMessageService;

			public MessageServiceReference(MessageServiceRegistry enclosingInstance, MessageServiceRegistration registration)
			{
				InitBlock(enclosingInstance);
				fRegistration = registration;
			}

			/// <summary>
			/// The reference leaves the list first so a later reconnect cannot register it again,
			/// then its live registration is closed; calling this twice is harmless.
			/// </summary>
			public virtual void unregister()
			{
				Enclosing_Instance.removeMessageServiceRegistration(this);
				if (fRegisteredMessageService != null)
				{
					fRegisteredMessageService.close();
					fRegisteredMessageService = null;
				}
			}
		}

		public MessageServiceRegistry(IModuleFeedbackChannel feedback, PostOffice po)
		{
			fModuleFeedback = feedback;
			fPostOffice = po;
		}

		/// <summary>
		/// Register a message service.
		/// 
		/// If a post office is associated with this registry, the service
		/// will also be registered with the post office.  The registration
		/// will be retained for use when connections are established in the
		/// future.
		/// </summary>
		public virtual IMessageServiceReference addMessageServiceRegistration(MessageServiceRegistration registration)
		{
			// Locks the registry so that adding a registration cannot interleave with
			// noticeConnected walking the list.
			lock (this)
			{
				MessageServiceReference reference = new MessageServiceReference(this, registration);
				if (fPostOffice != null)
				{
					// With no post office connected, the registration is only remembered and gets
					// registered later in noticeConnected.
					register(reference);
				}
				fRegistrations.add(reference);
				return reference;
			}
		}

		protected internal virtual IModuleFeedbackChannel getModuleFeedback()
		{
			return fModuleFeedback;
		}

		/// <summary>
		/// Remove a registration.
		/// </summary>
		private void removeMessageServiceRegistration(MessageServiceReference reference)
		{
			lock (this)
			{
				fRegistrations.remove(reference);
			}
		}

		/// <summary>
		/// Closes any earlier RegisteredMessageService on the reference before replacing it.
		/// </summary>
		private void register(MessageServiceReference @ref)
		{
			if (@ref.fRegisteredMessageService != null)
			{
				@ref.fRegisteredMessageService.close();
				@ref.fRegisteredMessageService = null;
			}
			RegisteredMessageService registered = new RegisteredMessageService(fPostOffice);
			registered.registerMessageService(@ref.fRegistration);
			@ref.fRegisteredMessageService = registered;
		}

		/// <summary>
		/// Called by the BeanActivator when the post office connects.
		/// 
		/// Register all  registered services with the post office. 
		/// </summary>
		protected internal virtual void noticeConnected(PostOffice po)
		{
			lock (this)
			{
				fPostOffice = po;
				IteratorGlue it = fRegistrations.iterator();
				while (it.hasNext())
				{
					MessageServiceReference r = (MessageServiceReference) it.next();
					// One registration failing is logged and skipped, so the rest are still
					// registered.
					try
					{
						register(r);
					}
					catch (com.melsabex.isengard.IsengardException e)
					{
						getModuleFeedback().error(e.ToString());
						getModuleFeedback().debug(e);
					}
				}
			}
		}

		/// <summary>
		/// Called by the BeanActivator when the post office disconnects.
		/// </summary>
		protected internal virtual void noticeDisconnected()
		{
			lock (this)
			{
				// Live registrations are left open here; only new additions wait until the next
				// connect.
				fPostOffice = null;
			}
		}

		private PostOffice fPostOffice;
		private IModuleFeedbackChannel fModuleFeedback;

		private ListGlue fRegistrations = new ArrayListGlue();
	}
}
