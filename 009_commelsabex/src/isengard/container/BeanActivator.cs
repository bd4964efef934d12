/*
 * Acts as the container-side handle of one bean. It builds the bean from its descriptor, hands
 * itself to the bean through init, and records the subscriptions, message services, sinks, pipes
 * and published streams the bean creates through it, so they can be closed together.
 * BeanContainerCore constructs it with a startup order, then calls activateBean, and later
 * passivateBean. Because the constructor already creates and initialises the bean, creation
 * failures surface from the constructor. StreamManager and MessageServiceReference are small views
 * handed to the bean that route back into the activator's collections. Several methods cast the
 * bean to a messaging interface, so the bean class must implement each interface it uses.
 */
using System;
using com.melsabex.isengard.container.beans;
using com.melsabex.util.feedback;
using com.melsabex.isengard.messageprimitives.stream;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.isengard.postoffice;
using com.melsabex.isengard.messageprimitives.sink;
using com.melsabex.isengard.messageprimitives.service;
using com.melsabex.isengard.registry;
using com.melsabex.isengard.messageprimitives.pipe;

namespace com.melsabex.isengard.container
{
	
	/// <summary>  This class represents on the inside portion of a bean and allows it to interact with
	/// the rest of the Isengard environment.
	/// 
	/// </summary>
	public class BeanActivator
	{
		/// <summary>
		/// Stream-facing view handed to the bean. It holds no state of its own and forwards each
		/// call either to the activator's subscription bookkeeping or to its BeanPublisher.
		/// </summary>
		private class StreamManager : IBeanStreamManager
		{
			private BeanActivator parentBeanActivator;

			public StreamManager(BeanActivator parent)
			{
				parentBeanActivator = parent;
			}
			/// <summary>
			/// Returns the publisher's count of created streams, not the number of subscriptions
			/// the activator holds.
			/// </summary>
			public virtual int getSubscriptionCount()
			{
				return parentBeanActivator.fPublisher.getSubscriptionCount();
			}
			/// <summary>
			/// A dynamic subscription becomes a DynamicBeanSubscription; otherwise it becomes a
			/// registered static subscriber (see the private addSubscription).
			/// </summary>
			public virtual void  addSubscription(System.String stream, bool dynamic)
			{
				parentBeanActivator.addSubscription(stream, dynamic);
			}
			public virtual void  removeSubscription(System.String stream)
			{
				parentBeanActivator.removeSubscription(stream);
			}
			public virtual void  createStream(System.String stream, System.Type clazz)
			{
				parentBeanActivator.fPublisher.createStream(stream, clazz);
			}
			public virtual void  createStream(System.String stream, System.Type clazz, MapGlue properties)
			{
				parentBeanActivator.fPublisher.createStream(stream, clazz, properties);
			}
			public virtual void  removeStream(System.String stream)
			{
				parentBeanActivator.fPublisher.removeStream(stream);
			}
			public virtual System.Object getPublisher()
			{
				return parentBeanActivator.fPublisher.getPublisher();
			}
			public virtual System.Object getPublisher(System.String name)
			{
				return parentBeanActivator.fPublisher.getPublisher(name);
			}
			public virtual void  addSubscription(StreamSpecifier stream)
			{
				parentBeanActivator.addSubscription(stream);
			}
			public virtual void  removeSubscription(StreamSpecifier stream)
			{
				parentBeanActivator.removeSubscription(stream);
			}
		}
		
		/// <summary>
		/// Handle returned from createMessageService. unregister removes the one service it wraps
		/// from the activator's set before closing it, so a later passivation does not close that
		/// service a second time.
		/// </summary>
		private class MessageServiceReference : IMessageServiceReference
		{
			private BeanActivator parentBeanActivator;
			private RegisteredMessageService fRegisteredMessageService;

			public MessageServiceReference(BeanActivator parent, RegisteredMessageService bms)
			{
				parentBeanActivator = parent;
				fRegisteredMessageService = bms;
			}
			public virtual void  unregister()
			{
				parentBeanActivator.fMessageServices.remove(fRegisteredMessageService);
				fRegisteredMessageService.close();
			}
		}
		
		/// <summary>
		/// Module tag shared by every activator for trace and debug output.
		/// </summary>
		private static Module sModule = new Module("BeanActivator");
		private PostOffice fPostOffice;
		/// <summary>
		/// Null until createBean succeeds, and null again after passivateBean.
		/// </summary>
		private AIsengardBean fBean;
		private IsengardBeanDescriptor fDescriptor;
		private BeanContainerCore fCore;
		private BeanPublisher fPublisher;
		/// <summary>
		/// Dynamic subscriptions, keyed by stream name.
		/// </summary>
		private MapGlue fDynamicSubscriptions;
		/// <summary>
		/// Static subscribers, keyed either by stream name or by StreamSpecifier depending on which
		/// addSubscription overload added them.
		/// </summary>
		private MapGlue fStaticSubscriptions;
		/// <summary>
		/// Message services, sinks and registry subscriptions are held in sets; pipes are keyed by
		/// the caller's key.
		/// </summary>
		private SetGlue fMessageServices;
		private SetGlue fMessageSinks;
		private SetGlue fRegistrySubscriptions;
		private HashMapGlue fMessagePipes;

		/// <summary>
		/// Position in the container's start order. BeanContainerCore sorts on it so that beans are
		/// passivated newest first.
		/// </summary>
		internal int fStartupOrder;

		internal BeanActivator(BeanContainerCore core, int startupOrder, IsengardBeanDescriptor descriptor)
		{
			fDescriptor = descriptor;
			fCore = core;
			fStartupOrder = startupOrder;
			// A descriptor without a post office name uses the container's post office; a named
			// one is fetched from the hub, or created there if it does not exist.
			System.String postOfficeName = fDescriptor.getPostOfficeName();
			if (postOfficeName == null)
			{
				fPostOffice = fCore.getPostOffice();
			}
			else
			{
				fPostOffice = fCore.getPostOffice().getPostOfficeHub().getOrCreatePostOffice(postOfficeName);
			}
			
			// All collections and the publisher must exist before createBean, because the bean's
			// init call receives this activator and can already register streams or services
			// through it.
			fDynamicSubscriptions = new HashMapGlue();
			fStaticSubscriptions = new HashMapGlue();
			fMessageServices = new HashSetGlue();
			fMessageSinks = new HashSetGlue();
			fRegistrySubscriptions = new HashSetGlue();
			fMessagePipes = new HashMapGlue();
			
			// The publisher shares the same post office as the bean's subscriptions and services.
			fPublisher = new BeanPublisher(fPostOffice);
			
			createBean();
		}
		
		/// <summary>
		/// Method getBean
		/// 
		/// </summary>
		/// <returns>AIsengardBean
		/// </returns>
		public virtual AIsengardBean getBean()
		{
			return fBean;
		}
		
		/// <summary>
		/// Method getBeanClass
		/// 
		/// </summary>
		/// <returns>String
		/// </returns>
		private System.String getBeanClass()
		{
			return fDescriptor.getBeanClassName();
		}
		
		/// <summary>
		/// Method getPostOffice
		/// 
		/// </summary>
		/// <returns>PostOffice
		/// </returns>
		public virtual PostOffice getPostOffice()
		{
			return fPostOffice;
		}
		
		/// <summary>
		/// Method getFeedbackChannel
		/// 
		/// </summary>
		/// <returns>IModuleFeedbackChannel
		/// </returns>
		public virtual IModuleFeedbackChannel getFeedbackChannel()
		{
			// Feedback comes from the container, so all beans of one container log to the same
			// channel.
			return fCore.getFeedbackChannel();
		}
		
		/// <summary>
		/// Method getClassLoader
		/// 
		/// </summary>
		/// <returns>ClassLoader
		/// </returns>
		private ClassLoaderGlue getClassLoader()
		{
			// Bean classes are loaded through the default class loader of the chosen post office's
			// hub.
			return this.getPostOffice().getPostOfficeHub().getDefaultClassloader();
		}
		
		/// <summary>
		/// Method getCore
		/// 
		/// </summary>
		/// <returns>BeanContainerCore
		/// </returns>
		internal virtual BeanContainerCore getCore()
		{
			return fCore;
		}
		
		/// <summary>
		/// Method getBeanDescriptor
		/// 
		/// </summary>
		/// <returns>IsengardBeanDescriptor
		/// </returns>
		internal virtual IsengardBeanDescriptor getBeanDescriptor()
		{
			return fDescriptor;
		}
		
		/// <summary>
		/// Method createBean
		/// Creates an instance of the Bean class.
		/// </summary>
		/// <returns>void
		/// 
		/// </returns>
		private void  createBean()
		{
			// Creates the bean through the descriptor, checks its type and calls init. Ordinary
			// exceptions are wrapped in a BeanActivationException that names the descriptor, while
			// SystemException subclasses pass through unwrapped.
			try
			{
				getFeedbackChannel().trace(sModule, "Activating bean:" + fDescriptor.getInstanceName());
				System.Object bean = fDescriptor.createBean(getClassLoader());
				if (!(bean is AIsengardBean))
				{
					// MethodAccessException derives from SystemException, so this type failure is
					// rethrown by the first catch rather than wrapped.
					throw new System.MethodAccessException("Bean class not implementation of IsengardBean");
				}

				this.fBean = (AIsengardBean)bean;
				this.fBean.init(this, fDescriptor);
			}
			catch (System.SystemException se)
			{
				throw se;
			}
			catch (System.Exception e)
			{
				throw new BeanActivationException(fDescriptor, e);
			}
		}
		
		/// <summary>
		/// Each call returns a new StreamManager, but every one of them acts on this activator's
		/// shared collections.
		/// </summary>
		public virtual IBeanStreamManager getStreamManager()
		{
			return new BeanActivator.StreamManager(this);
		}

		/// <summary>
		/// The bean itself is the pipe's data handler, so it must implement IMessagePipeData. The
		/// endpoint is stored under the key so that destroyMessagePipe or passivation can close it.
		/// </summary>
		public virtual AAsyncMessagePipeEndpoint createMessagePipe(System.Object key, System.Type clazz)
		{
			AAsyncMessagePipeEndpoint mpe = new AAsyncMessagePipeEndpoint(fPostOffice, clazz, (IMessagePipeData) this.fBean);
			fMessagePipes.put(key, mpe);
			return mpe;
		}

		/// <summary>
		/// An unknown key is ignored.
		/// </summary>
		public virtual void  destroyMessagePipe(System.Object key)
		{
			AAsyncMessagePipeEndpoint endPoint = (AAsyncMessagePipeEndpoint) fMessagePipes.remove(key);
			if (endPoint != null)
			{
				endPoint.close();
			}
		}

		/// <summary>
		/// Null securityGroups opens the service to all groups; otherwise only the listed groups
		/// may access it. The bean is the handler and must implement IMessageService.
		/// </summary>
		public virtual IMessageServiceReference createMessageService(System.Type interfaceClass, System.String serviceName, System.String[] securityGroups, bool isGrouped)
		{
			RegisteredMessageService rms = new RegisteredMessageService(fPostOffice);
			
			if (securityGroups == null)
			{
				rms.allowAllGroupsToAccess();
			}
			else
			{
				rms.setGroupAccess(securityGroups);
			}

			rms.setGrouped(isGrouped);
			rms.registerService(interfaceClass, serviceName, (IMessageService) this.fBean);
			fMessageServices.add(rms);
			return new BeanActivator.MessageServiceReference(this, rms);
		}
		
		/// <summary>
		/// Delegates with the bean as the handler through the registration-based overload, which
		/// passes a null service name.
		/// </summary>
		public virtual IMessageServiceReference createMessageService(System.Type interfaceClass, System.String[] securityGroups, bool isGrouped)
		{
			return createMessageService((IMessageService) this.fBean, interfaceClass, securityGroups, isGrouped);
		}

		/// <summary>
		/// Common path for the services declared in the descriptor and for the overloads above. The
		/// service is tracked so that passivation closes it.
		/// </summary>
		public virtual IMessageServiceReference createMessageService(MessageServiceRegistration registration)
		{
			RegisteredMessageService rms = new RegisteredMessageService(fPostOffice);
			rms.registerMessageService(registration);

			fMessageServices.add(rms);
			return new BeanActivator.MessageServiceReference(this, rms);
		}
		
		public virtual IMessageServiceReference createMessageService(IMessageService handler, System.Type interfaceClass, System.String[] securityGroups, bool isGrouped)
		{
			return createMessageService(new MessageServiceRegistration(handler, interfaceClass, null, securityGroups, isGrouped));
		}
		
		/// <summary>
		/// Derives the service name from the interface and location, then closes the first tracked
		/// service whose name matches. Does nothing if no service matches.
		/// </summary>
		public virtual void  destroyMessageService(System.Type interfaceClass, System.String location)
		{
			System.String serviceName = RegisteredMessageService.getServiceName(interfaceClass, location);
			RegisteredMessageService rms = null;
			IteratorGlue it = fMessageServices.iterator();
			while (it.hasNext())
			{
				RegisteredMessageService t = (RegisteredMessageService) it.next();
				if (t.getServiceInfo().getServiceName().Equals(serviceName))
				{
					rms = t;
					break;
				}
			}
			
			if (rms != null)
			{
				fMessageServices.remove(rms);
				rms.close();
			}
		}
		
		/// <summary>
		/// Creates a sink with an explicit name and a separate notification target; null
		/// securityGroups allows all groups.
		/// </summary>
		public virtual void  createMessageSink(System.String sinkName, System.Type interfaceClass, System.String[] securityGroups, ISinkNotification notification)
		{
			RegisteredMessageSink sink = new RegisteredMessageSink(fPostOffice, interfaceClass, sinkName, notification);
			if (securityGroups == null)
			{
				sink.allowAllGroupsToAccess();
			}
			else
			{
				sink.setGroupAccess(securityGroups);
			}
			fMessageSinks.add(sink);
		}
		
		/// <summary>
		/// Creates an unnamed sink whose notifications go to the bean, which must therefore
		/// implement ISinkNotification.
		/// </summary>
		public virtual void  createMessageSink(System.Type interfaceClass, System.String[] securityGroups)
		{
			RegisteredMessageSink sink = new RegisteredMessageSink(fPostOffice, interfaceClass, (ISinkNotification) fBean);
			if (securityGroups == null)
			{
				sink.allowAllGroupsToAccess();
			}
			else
			{
				sink.setGroupAccess(securityGroups);
			}
			fMessageSinks.add(sink);
		}
		
		/// <summary>
		/// The BeanStreamSubscription activates in its constructor and reports matching streams
		/// back through newStreamAvailable and streamWentAway.
		/// </summary>
		public virtual void  createRegistrySubscription(System.String subscriptionName)
		{
			fRegistrySubscriptions.add(new BeanStreamSubscription(fPostOffice, subscriptionName, this));
		}
		
		/// <summary>
		/// Method activate
		/// This will activate the bean and create/start any associated services.
		/// 
		/// </summary>
		/// <throws>  BeanActivationException </throws>
		internal virtual void  activateBean()
		{
			// Dependencies are checked first. Then every interface declared for a service is
			// verified against the bean before start, so a mismatch fails with nothing started.
			fBean.checkDependencies();
			
			MessageServiceRegistration[] registrations = this.getBeanDescriptor().getMessageServices();
			
			for (int i = 0; i < registrations.Length; i++)
			{
				// just make sure everything is in order...
				if (!registrations[i].getInterfaceClass().IsInstanceOfType(fBean))
				{
					throw new BeanActivationException(fDescriptor, new System.InvalidCastException(fBean.GetType().FullName + " does not implement " + registrations[i].getInterfaceClass().FullName));
				}
			}
			try
			{
				// If registering a service fails, the bean is stopped again (a failure in stop is
				// only logged) and the original exception is rethrown to the outer catch.
				fBean.start();
				try
				{
					for (int i = 0; i < registrations.Length; i++)
					{
						createMessageService(registrations[i]);
					}
				}
				catch (System.Exception e)
				{
					try
					{
						fBean.stop();
					}
					catch (System.Exception ignore)
					{
						getFeedbackChannel().error(ignore.ToString());
					}
					throw e;
				}
			}
			catch (System.Exception e)
			{
				// Any start or registration failure closes everything created so far, including
				// services registered before the failing one, and is then wrapped as a
				// BeanActivationException.
				stopServicesAndSubscriptions();
				throw new BeanActivationException(fDescriptor, e);
			}
			// The publisher is activated only after the bean started and every declared service
			// registered.
			fPublisher.activate();
		}
		
		/// <summary>
		/// The bean must implement IMessageStream for both kinds of subscription.
		/// </summary>
		private void  addSubscription(System.String subName, bool dynamic)
		{
			DynamicBeanSubscription subscription;
			
			if (dynamic)
			{
				if (getFeedbackChannel().isTraceEnabled(sModule))
				{
					getFeedbackChannel().trace(sModule, "Registering:" + getInstanceName() + " for " + subName);
				}
				
				subscription = null;
				
				subscription = new DynamicBeanSubscription(this.getPostOffice(), (IMessageStream) fBean, fBean, subName);
				fDynamicSubscriptions.put(subName, subscription);
				
			}
			else
			{
				RegisteredMessageStreamSubscriber subscriber = new RegisteredMessageStreamSubscriber(fPostOffice);
				subscriber.subscribeTo(subName, (IMessageStream) fBean);
				fStaticSubscriptions.put(subName, subscriber);
			}
		}
		
		/// <summary>
		/// Keyed by the StreamSpecifier itself, so removal must go through the StreamSpecifier
		/// overload.
		/// </summary>
		public virtual void addSubscription(StreamSpecifier stream)
		{
			MessageStreamSubscriber ams = new MessageStreamSubscriber(fPostOffice);
			ams.subscribeTo(stream.getStreamAddress(), (IMessageStream) fBean);
			fStaticSubscriptions.put(stream, ams);
		}
		
		public virtual void  removeSubscription(StreamSpecifier stream)
		{
			// An unknown specifier is ignored.
			MessageStreamSubscriber sub = (MessageStreamSubscriber) fStaticSubscriptions.remove(stream);
			if (sub != null)
			{
				sub.close();
			}
		}
		
		/// <summary>
		/// Looks in the static map first and falls back to the dynamic map only when no static
		/// entry exists under the name.
		/// </summary>
		private void  removeSubscription(System.String subName)
		{
			RegisteredMessageStreamSubscriber sub = (RegisteredMessageStreamSubscriber) fStaticSubscriptions.remove(subName);
			if (sub != null)
			{
				sub.close();
			}
			else
			{
				DynamicBeanSubscription dSub = (DynamicBeanSubscription) fDynamicSubscriptions.remove(subName);
				if (dSub != null)
				{
					dSub.close();
				}
			}
		}
		
		internal virtual System.String getInstanceName()
		{
			return fDescriptor.getInstanceName();
		}
		
		/// <summary>
		/// Registry callbacks are forwarded only when the bean implements IStreamNotification;
		/// otherwise they are dropped.
		/// </summary>
		public virtual void  newStreamAvailable(StreamSpecifier stream, RegistryEntry properties)
		{
			if (fBean is IStreamNotification)
			{
				((IStreamNotification) fBean).streamAvailable(stream, properties);
			}
		}
		
		public virtual void  streamWentAway(StreamSpecifier stream, RegistryEntry properties)
		{
			if (fBean is IStreamNotification)
			{
				((IStreamNotification) fBean).streamWentAway(stream, properties);
			}
		}
		
		/// <summary>
		/// Method passivate
		/// This will halt the message service, tell the fBean to stop and cleanup
		/// its resources.
		/// </summary>
		internal virtual void  passivateBean()
		{
			bool debugEnabled = getFeedbackChannel().isDebugEnabled(sModule);
			
			if (debugEnabled)
			{
				getFeedbackChannel().debug(sModule, "passivating bean:" + getInstanceName());
			}
			
			// A failure in stop is logged rather than rethrown, so cleanup always runs.
			try
			{
				fBean.stop();
			}
			catch (System.Exception e)
			{
				getFeedbackChannel().error("Caught Exception while passivating bean " + fBean);
				getFeedbackChannel().verbose(e);
			}
			
			stopServicesAndSubscriptions();
			// Clearing the bean makes later getBean calls return null.
			fBean = null;
		}
		
		/// <summary>
		/// Closes and clears in a fixed order: dynamic, static and registry subscriptions, then
		/// services, sinks and pipes, and finally the publisher's streams. Used both for normal
		/// passivation and to undo a failed activation.
		/// </summary>
		private void  stopServicesAndSubscriptions()
		{
			bool debugEnabled = getFeedbackChannel().isDebugEnabled(sModule);

			IteratorGlue dsi = fDynamicSubscriptions.values().iterator();
			while (dsi.hasNext())
			{
				DynamicBeanSubscription dbs = (DynamicBeanSubscription) dsi.next();
				dbs.close();
			}
			fDynamicSubscriptions.clear();
			
			IteratorGlue ssi = fStaticSubscriptions.values().iterator();
			while (ssi.hasNext())
			{
				MessageStreamSubscriber rmss = (MessageStreamSubscriber) ssi.next();
				rmss.close();
			}
			fStaticSubscriptions.clear();
			
			IteratorGlue rsi = fRegistrySubscriptions.iterator();
			while (rsi.hasNext())
			{
				BeanStreamSubscription bss = (BeanStreamSubscription) rsi.next();
				bss.close();
			}
			fRegistrySubscriptions.clear();
			
			IteratorGlue mi = fMessageServices.iterator();
			while (mi.hasNext())
			{
				RegisteredMessageService rms = (RegisteredMessageService) mi.next();
				if (debugEnabled)
				{
					getFeedbackChannel().debug(sModule, "closing service: " + rms);
				}
				rms.close();
			}
			fMessageServices.clear();
			
			IteratorGlue msi = fMessageSinks.iterator();
			while (msi.hasNext())
			{
				RegisteredMessageSink rms = (RegisteredMessageSink) msi.next();
				if (debugEnabled)
				{
					getFeedbackChannel().debug(sModule, "closing sink: " + rms);
				}
				rms.close();
			}
			fMessageSinks.clear();
			
			IteratorGlue mpi = fMessagePipes.values().iterator();
			while (mpi.hasNext())
			{
				AAsyncMessagePipeEndpoint mpe = (AAsyncMessagePipeEndpoint) mpi.next();
				if (debugEnabled)
				{
					getFeedbackChannel().debug(sModule, "closing pipe: " + mpe);
				}
				mpe.close();
			}
			fMessagePipes.clear();
			
			fPublisher.deactivate();
		}
		
		/// <summary>
		/// Shared state lives in the container, so it is visible to every bean in it and guarded by
		/// the container's lock.
		/// </summary>
		public virtual System.Object getSharedState(System.Object key)
		{
			return fCore.getSharedState(key);
		}
		
		public virtual void  setSharedState(System.Object key, System.Object value)
		{
			fCore.setSharedState(key, value);
		}
		
		/// <summary>
		/// Registers the bean itself with the post office to receive post office notifications.
		/// </summary>
		public virtual void  receivePostOfficeNotification()
		{
			fPostOffice.addPostOfficeNotification(fBean);
		}
		
		public override System.String ToString()
		{
			return "BeanActivator[" + fDescriptor + "]";
		}
	}
}
