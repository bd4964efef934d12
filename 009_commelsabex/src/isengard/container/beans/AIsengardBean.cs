namespace com.melsabex.isengard.container.beans
{
	using IContentFilter = com.melsabex.isengard.messageprimitives.content.IContentFilter;
	using MessageServiceRegistration = com.melsabex.isengard.container.MessageServiceRegistration;
	using IMessageServiceReference = com.melsabex.isengard.container.IMessageServiceReference;
	using IMessageService = com.melsabex.isengard.messageprimitives.service.IMessageService;
	using MessageServiceFactory = com.melsabex.isengard.messageprimitives.service.MessageServiceFactory;
	using MessageServiceInfo = com.melsabex.isengard.messageprimitives.service.MessageServiceInfo;
	using ISinkNotification = com.melsabex.isengard.messageprimitives.sink.ISinkNotification;
	using StreamSpecifier = com.melsabex.isengard.messageprimitives.stream.StreamSpecifier;
	using QuerySyntaxException = com.melsabex.isengard.ongoingquery.QuerySyntaxException;
	using PostOffice = com.melsabex.isengard.postoffice.PostOffice;
	using IPostOfficeNotification = com.melsabex.isengard.postoffice.IPostOfficeNotification;
	using PostOfficeSpecifier = com.melsabex.isengard.postoffice.PostOfficeSpecifier;
	using RemoteCallerInfo = com.melsabex.isengard.postoffice.RemoteCallerInfo;
	using ALifeCycle = com.melsabex.util.ALifeCycle;
	using UnexpectedExceptionError = com.melsabex.util.exception.UnexpectedExceptionError;
	using MapGlue = com.melsabex.dotnetglue.java.util.MapGlue;
	using Executor = com.melsabex.EDU.oswego.cs.dl.util.concurrent.Executor;
	using CheckParameter = com.melsabex.isengard.util.parameter.CheckParameter;
	using Assertion = com.melsabex.wilyassert.Assertion;
	using Module = com.melsabex.util.feedback.Module;

	/// <summary>
	/// Abstract base class for Isengard Beans.  The Isengard architecture
	/// assumes no inheritance from IsengardBean, but provides this abstract
	/// base class as a helpful base to assist users in writing managed beans.
	/// 
	/// Methods starting with get*() or set*() are expected to follow the
	/// JavaBean specification for naming conventions.  Methods not following
	/// these conventions, are prefixed with a "query" for "get" methods, or
	/// "control" for all other methods.
	/// </summary>
	public abstract class AIsengardBean : ALifeCycle, IPostOfficeNotification
	{
		private IsengardBeanDescriptor fBeanDescriptor;
		private BeanActivator fBeanActivator;
		private Module fModule;

		/// <summary>
		/// The module is created in the base constructor, so an override of createModuleName or
		/// createModule runs before subclass fields are initialized.
		/// </summary>
		public AIsengardBean() : base()
		{

			fModule = createModule(createModuleName());
		}

		public abstract void activate();
		public virtual void passivate()
		{
		}

		public virtual void checkDependencies()
		{
		}

		/// <summary>
		/// Starting the lifecycle calls activate; stopping it calls passivate.
		/// </summary>
		protected internal override void doStart()
		{
			activate();
		}

		protected internal override void doStop()
		{
			passivate();
		}

		public virtual bool isReferencingObject(object obj)
		{
			return false;
		}

		/// <summary>
		/// Destroy this bean.  The bean should take this method to cleanup
		/// all of its internal resources, and make itself eligble for garbage
		/// collection.
		/// </summary>
		public virtual void destroy()
		{
		}

		/// <summary>
		/// Read the shared object stored under the key
		/// </summary>
		public object getSharedState(object key)
		{
			// The shared state methods and most others below need init to have run first, since
			// fBeanActivator is null until then.
			return fBeanActivator.getSharedState(key);
		}
		/// <summary>
		/// Set the shared object stored under the key
		/// </summary>
		public void setSharedState(object key, object value_Renamed)
		{
			fBeanActivator.setSharedState(key, value_Renamed);
		}

		public void init(BeanActivator beanActivator, IsengardBeanDescriptor beanDescriptor)
		{
			fBeanDescriptor = beanDescriptor;
			fBeanActivator = beanActivator;
		}

		/// <returns> the original data so that callers can decide to leave it around if they like.
		/// </returns>
		public object updateInstanceData(object data)
		{
			// Save the old data for calling the notification
			object oldData = getBeanDescriptor().getInstanceData();
			// The old value is read first so instanceDataChanged gets the value that was just
			// replaced.
			getBeanDescriptor().setInstanceData(data);
			instanceDataChanged(oldData);
			return oldData;
		}

		protected internal PostOffice getPostOffice()
		{
			return fBeanActivator.getPostOffice();
		}

		public virtual void receivePostOfficeNotification()
		{
			fBeanActivator.receivePostOfficeNotification();
		}

		/// <summary>
		/// Get an executor for sending asynchronous message handling
		/// for this bean.
		/// It is guaranteed that asynchronous responses to method
		/// calls all uses this executor for delivering the response.
		/// </summary>
		protected internal virtual Executor getOrderedAsyncExecutor()
		{
			return getPostOffice().getOrderedAsyncExecutor();
		}

		/// <summary>
		/// Get an executor for sending asynchronous message handling
		/// for this bean.
		/// It is not guaranteed that the message order is kept,
		/// the ordering is only guaranteed if the message responses
		/// are somehow synchronized in the handlers.
		/// </summary>
		protected internal virtual Executor getUnorderedAsyncExecutor()
		{
			return getPostOffice().getUnorderedAsyncExecutor();
		}

		/// <summary>
		/// Get the feedback channel for logging for this bean.
		/// </summary>
		protected internal com.melsabex.util.feedback.IModuleFeedbackChannel getFeedbackChannel()
		{
			return fBeanActivator.getFeedbackChannel();
		}

		/// <summary>
		/// Create a hooked up module for logging for this bean.
		/// </summary>
		protected internal virtual Module createModule(string moduleName)
		{

			CheckParameter.notNull("Module Name", moduleName);
			return new Module(moduleName);
		}

		protected internal virtual void instanceDataChanged(object oldData)
		{
		}

		/// <summary>
		/// The 2 variants return the service reference; the plain-named overloads drop it.
		/// </summary>
		protected internal IMessageServiceReference createMessageService2(System.Type interfaceClass, string relativeServiceName, string[] securityGroups)
		{
			// The bean itself is cast to IMessageService as the handler, so this overload only
			// works for beans that implement that interface.
			return createMessageService(new MessageServiceRegistration((IMessageService) this, interfaceClass, relativeServiceName, securityGroups));
		}

		protected internal void createMessageService(System.Type interfaceClass, string relativeServiceName, string[] securityGroups)
		{
			createMessageService2(interfaceClass, relativeServiceName, securityGroups);
		}
		protected internal IMessageServiceReference createMessageService2(System.Type interfaceClass, string[] securityGroups)
		{
			return createMessageService(new MessageServiceRegistration((IMessageService) this, interfaceClass, null, securityGroups));
		}

		protected internal void createMessageService(System.Type interfaceClass, string[] securityGroups)
		{
			createMessageService2(interfaceClass, securityGroups);
		}
		protected internal IMessageServiceReference createMessageService2(IMessageService handler, System.Type interfaceClass, string[] securityGroups)
		{
			return createMessageService(new MessageServiceRegistration(handler, interfaceClass, null, securityGroups));
		}

		protected internal void createMessageService(IMessageService handler, System.Type interfaceClass, string[] securityGroups)
		{
			createMessageService2(handler, interfaceClass, securityGroups);
		}
		protected internal IMessageServiceReference createMessageService(MessageServiceRegistration registration)
		{
			return fBeanActivator.createMessageService(registration);
		}

		protected internal void destroyMessageService(System.Type interfaceClass, string relativeServiceName)
		{
			fBeanActivator.destroyMessageService(interfaceClass, relativeServiceName);
		}

		protected internal void destroyMessageService(System.Type interfaceClass)
		{
			fBeanActivator.destroyMessageService(interfaceClass, null);
		}

		/// <summary>
		/// The post office will automatically dispatch the request to
		/// one of the services implementing the specified service.
		/// Usually used for writing services outside the bean as well
		/// as pipeline client/services.
		/// </summary>
		protected internal void createGroupedMessageService(System.Type interfaceClass, string serviceName, string[] securityGroups)
		{
			// The final true marks the service as grouped.
			fBeanActivator.createMessageService(interfaceClass, serviceName, securityGroups, true);
		}

		/// <summary>
		/// Create a sink for processing messages.
		/// </summary>
		protected internal void createMessageSink(string sinkName, System.Type interfaceClass, string[] securityGroups, ISinkNotification notification)
		{
			fBeanActivator.createMessageSink(sinkName, interfaceClass, securityGroups, notification);
		}

		/// <summary>
		/// Create a sink for processing messages.
		/// </summary>
		protected internal void createMessageSink(System.Type interfaceClass, string[] securityGroups)
		{
			fBeanActivator.createMessageSink(interfaceClass, securityGroups);
		}

		/// <summary>
		/// Create a registry client with the given subscription.
		/// </summary>
		protected internal void createRegistrySubscription(string subscriptionName)
		{
			fBeanActivator.createRegistrySubscription(subscriptionName);
		}

		protected internal virtual Module getModule()
		{
			return fModule;
		}

		/// <summary>
		/// Return information about a remote caller.  Generally useful for
		/// identifying the sender of a remote invocation.
		/// </summary>
		protected internal RemoteCallerInfo getRemoteCallerInfo()
		{
			return PostOffice.getRemoteCallerInfo();
		}

		/// <summary>
		/// Allow access to the bean descriptor.  Useful when beans need to
		/// identify themselves for other beans who are loooking for particular
		/// instances.
		/// </summary>
		protected internal IsengardBeanDescriptor getBeanDescriptor()
		{
			return fBeanDescriptor;
		}

		protected internal IBeanStreamManager getBeanPublisher()
		{
			return fBeanActivator.getStreamManager();
		}

		protected internal int getSubscriptionCount()
		{
			return getBeanPublisher().getSubscriptionCount();
		}

		protected internal com.melsabex.isengard.messageprimitives.pipe.AAsyncMessagePipeEndpoint createMessagePipe(object pipeName, System.Type clazz)
		{
			return fBeanActivator.createMessagePipe(pipeName, clazz);
		}

		protected internal void destroyMessagePipe(object pipeName)
		{
			fBeanActivator.destroyMessagePipe(pipeName);
		}

		protected internal void publishToStream(string stream, System.Type interfaceClass)
		{
			fBeanActivator.getStreamManager().createStream(stream, interfaceClass);
		}

		protected internal void subscribeToStream(string streamName)
		{
			try
			{
				// A plain stream name is not treated as a pattern, so a QuerySyntaxException is
				// not expected here and is rethrown as an error.
				fBeanActivator.getStreamManager().addSubscription(streamName, false);
			}
			catch (QuerySyntaxException x)
			{
				throw new UnexpectedExceptionError(x);
			}
		}

		protected internal void subscribeToMatchingStreams(string streamRegEx)
		{
			// Pattern subscriptions let QuerySyntaxException reach the caller, since the pattern
			// comes from the caller.
			fBeanActivator.getStreamManager().addSubscription(streamRegEx, true);
		}

		protected internal void addSubscription(StreamSpecifier stream)
		{
			fBeanActivator.getStreamManager().addSubscription(stream);
		}

		protected internal void createStream(string stream, System.Type clazz, 
				MapGlue properties)
		{
			fBeanActivator.getStreamManager().createStream(stream, clazz, properties);
		}

		protected internal void removeSubscription(string stream)
		{
			fBeanActivator.getStreamManager().removeSubscription(stream);
		}

		protected internal void removeStream(string stream)
		{
			fBeanActivator.getStreamManager().removeStream(stream);
		}

		protected internal object getService(System.Type clazz, MessageServiceInfo serviceInfo)
		{
			return MessageServiceFactory.getService(getPostOffice(), clazz, serviceInfo);
		}

		protected internal object getMessageServiceSafe(System.Type clazz)
		{
			try
			{
				return getMessageService(clazz);
			}
			catch (System.Exception x)
			{
				throw new UnexpectedExceptionError(x);
			}
		}
		protected internal object getMessageService(System.Type clazz)
		{
			return MessageServiceFactory.getService(getPostOffice(), clazz);
		}

		protected internal object getServiceSafe(System.Type clazz, string location)
		{
			try
			{
				return getService(clazz, location);
			}
			catch (System.Exception x)
			{
				throw new UnexpectedExceptionError(x);
			}
		}


		protected internal object getServiceSafe(System.Type clazz)
		{
			return MessageServiceFactory.getServiceSafe(getPostOffice(), clazz);
		}

		protected internal object getService(System.Type clazz, string location)
		{
			return MessageServiceFactory.getService(getPostOffice(), clazz, location);
		}

		protected internal object getPublisher()
		{
			return fBeanActivator.getStreamManager().getPublisher();
		}

		protected internal object getPublisher(string name)
		{
			return fBeanActivator.getStreamManager().getPublisher(name);
		}

		/// <summary>
		/// Takes the text after the last dot of the full type name, e.g. "a.b.MyBean" gives
		/// "MyBean"; a name without a dot is returned unchanged.
		/// </summary>
		protected internal virtual string createModuleName()
		{
			string className = base.GetType().FullName;
			return className.Substring(className.LastIndexOf('.') + 1);
		}

		public virtual void postOfficeAdded(PostOfficeSpecifier postOffice)
		{
		}

		public virtual void postOfficeRemoved(PostOfficeSpecifier postOffice)
		{
		}
	}
}
