namespace com.melsabex.isengard.container
{
	using AStreamSubscription = com.melsabex.isengard.service.subscription.stream.AStreamSubscription;
	using IContentFilter = com.melsabex.isengard.messageprimitives.content.IContentFilter;
	using IMessageStream = com.melsabex.isengard.messageprimitives.stream.IMessageStream;
	using MessageStreamSubscriber = com.melsabex.isengard.messageprimitives.stream.MessageStreamSubscriber;
	using StreamSpecifier = com.melsabex.isengard.messageprimitives.stream.StreamSpecifier;
	using AIsengardBean = com.melsabex.isengard.container.beans.AIsengardBean;
	using MatchingAll = com.melsabex.isengard.messageprimitives.content.expression.MatchingAll;
	using PostOffice = com.melsabex.isengard.postoffice.PostOffice;
	using RegistryEntry = com.melsabex.isengard.registry.RegistryEntry;
	using HashMapGlue = com.melsabex.dotnetglue.java.util.HashMapGlue;
	using IteratorGlue = com.melsabex.dotnetglue.java.util.IteratorGlue;
	using MapGlue = com.melsabex.dotnetglue.java.util.MapGlue;
	using Assertion = com.melsabex.wilyassert.Assertion;
	using Module = com.melsabex.util.feedback.Module;

	/// <summary>
	/// A DynamicBeanSubscription allows managed beans to create subscriptions 
	/// based on a text match to content published by other distributed 
	/// building blocks.
	/// </summary>

	internal class DynamicBeanSubscription
	{
		/// <summary>
		/// The actual StreamSubscription object that is managing the 
		/// resource subscriptions.  </summary>
		private class BeanStreamSubscription : AStreamSubscription
		{
			/// <summary>
			/// Passes the enclosing DynamicBeanSubscription in explicitly so the stream callbacks
			/// can reach its subscription map and call handler.
			/// </summary>
			public BeanStreamSubscription(DynamicBeanSubscription enclosingInstance, PostOffice po, string matchingPattern) : base(po, matchingPattern)
			{
				InitBlock(enclosingInstance);
			}
			public virtual void subscribe()
			{
				activateSubscription();
			}
			/// <summary>
			/// This is the method that is called when a new matching content 
			/// source comes on line.
			/// 
			/// Once a matching content source is found, the DynamicBeanStreamSubscription 
			/// class will attempt to establish a link with the content publisher.
			/// In establishing a connection, the call handler passed to the bean
			/// stream manager will be registered for this resource name to 
			/// receive all messages sent to this resource.  </summary>
			/// <param name="stream"> The stream that is new  </param>
			/// <param name="properties"> The properties that is describing it.  </param>
			protected internal override void newStreamAvailable(StreamSpecifier stream, RegistryEntry properties)
			{
				// Checking the trace level first avoids building the message string when tracing
				// is off.
				if (getFeedbackChannel().isTraceEnabled())
				{
					getFeedbackChannel().trace(sModule, "DynamicBeanSubscription available:" + stream.getStreamName() + " for bean " + Enclosing_Instance.fBean.ToString());
				}
				// Repeated announcements of the same stream are absorbed by subscribeTo, which
				// skips streams already in the map.
				Enclosing_Instance.subscribeTo(stream, Enclosing_Instance.fCallHandler);
			}

			/// <summary>
			/// This method is called when a resource disappears from the distributed 
			/// data capture network.
			/// 
			/// If an active connection with this resource exists, 
			/// the DynamicBeanStreamSubscription class will remove the subscription
			/// and close it.  </summary>
			/// <param name="stream"> The stream that went away  </param>
			/// <param name="properties"> The properties that is describing it.  </param>
			protected internal override void streamWentAway(StreamSpecifier stream, RegistryEntry properties)
			{
				if (getFeedbackChannel().isTraceEnabled())
				{
					getFeedbackChannel().trace(sModule, "DynamicBeanSubscription available:" + stream.getStreamName() + " for bean " + Enclosing_Instance.fBean.ToString());
				}
				// A stream that was never subscribed, or whose subscribe failed, has no map entry,
				// so this becomes a no-op.
				Enclosing_Instance.unsubscribeFrom(stream, Enclosing_Instance.fCallHandler);
			}

			private void InitBlock(DynamicBeanSubscription enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			private DynamicBeanSubscription enclosingInstance;
			public DynamicBeanSubscription Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
			}
		}

		/// <summary>
		/// Subscribing starts in the constructor, so the callbacks can run before construction
		/// returns; every field they read is assigned above that call.
		/// </summary>
		internal DynamicBeanSubscription(PostOffice po, IMessageStream handler, AIsengardBean bean, string query)
		{
			fCallHandler = handler;

			fPostOffice = po;

			fBean = bean;
			fSubscriptions = new HashMapGlue();
			fFeedback = po.getFeedbackChannel();

			// This must stay after fSubscriptions is created, because newStreamAvailable may write
			// to the map as soon as subscribe is called.
			fStreamSubscription = new BeanStreamSubscription(this, po, query);

			fStreamSubscription.subscribe();
		}

		/// <summary>
		/// Close this stream subscription.  </summary>
		internal virtual void close()
		{
			// The pattern subscription is closed first so no new streams are added while the
			// per-stream subscribers are being closed.
			fStreamSubscription.close();

			// The map is walked here without taking its lock, unlike subscribeTo and
			// unsubscribeFrom.
			IteratorGlue it = fSubscriptions.values().iterator();
			while (it.hasNext())
			{
				MessageStreamSubscriber mss = (MessageStreamSubscriber) it.next();
				mss.close();
			}
			fSubscriptions.clear();
		}

		/// <summary>
		/// Keyed by StreamSpecifier, so at most one subscriber exists per stream; a second call for
		/// the same stream does nothing.
		/// </summary>
		private void subscribeTo(StreamSpecifier stream, IMessageStream callHandler)
		{
			lock (fSubscriptions)
			{
				if (!fSubscriptions.containsKey(stream))
				{
					try
					{

						MessageStreamSubscriber mss = new MessageStreamSubscriber(fPostOffice);
						mss.subscribeTo(stream.getStreamAddress(), callHandler);

						// The entry is stored only after subscribeTo succeeds, so a
						// ConnectionException leaves no entry and a later announcement can try
						// again.
						fSubscriptions.put(stream, mss);
					}
					catch (com.melsabex.isengard.messageprimitives.ConnectionException)
					{
						// ignore this for now -- we'll find out later when the resource 
						// goes away because the subscriptionManager will killed it
					}
				}
			}
		}

		private void unsubscribeFrom(StreamSpecifier stream, IMessageStream callHandler)
		{

			lock (fSubscriptions)
			{
				// Removing before closing means a concurrent subscribeTo for the same stream will
				// make a fresh subscriber rather than reuse one that is closing.
				MessageStreamSubscriber mss = (MessageStreamSubscriber) fSubscriptions.remove(stream);

				if (mss != null)
				{
					mss.close();
				}
			}
		}

		private static Module sModule = new Module("BeanStreamSubscription");

		private MapGlue fSubscriptions;
		private IMessageStream fCallHandler;
		private AIsengardBean fBean;
		private PostOffice fPostOffice;

		private BeanStreamSubscription fStreamSubscription;

		private com.melsabex.util.feedback.IModuleFeedbackChannel fFeedback;
	}
}
