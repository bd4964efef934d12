namespace com.melsabex.isengard.messageprimitives.synchronizer
{
	using System;
	using com.melsabex.dotnetglue.java.lang.reflect;
	using com.melsabex.isengard.message;
	using com.melsabex.isengard.messageprimitives.sink;
	using com.melsabex.isengard.messageprimitives.stream;
	using com.melsabex.isengard.postoffice;
	using System.Reflection;

	/// <summary> This is a synchronizer, which means that it acts like a method called
	/// message.  Messages sent to it will all be sent as on.  (Though as of yet
	/// there is no semantic distinction made for synchronized messages.)  Each
	/// synchronizer consists of two parts.  One half receives the actual signals
	/// and posts out to a stream.  The other half just reposts what arrives into
	/// a synchronized stream.
	/// 
	/// </summary>
	/// <seealso cref="MessageStreamPublisher">
	/// </seealso>
	/// <seealso cref="MessageStreamSubscriber">
	/// </seealso>
	/// <seealso cref="MessageSink">
	/// </seealso>
	public class MessageSynchronizer:MessageStreamPublisher
	{
		/// <summary>
		/// The sink receives the incoming calls and, while subscribers exist, republishes them to
		/// the stream.
		/// </summary>
		private LocalSink fLocalSink;
		private bool fIsPublishing;
		
		
		/// <summary>
		/// Registered as the raw method handler of its MessageSink, so every call arrives through
		/// rawMethodHandler without per-interface reflection.
		/// </summary>
		private class LocalSink:IRawMessageSink, IMessageSink, IRawMethodHandler, ISinkNotification
		{
			private MessageSynchronizer enclosingInstance;
			private MessageSink fSink;
			private void  InitBlock(MessageSynchronizer enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			public MessageSynchronizer Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}

			public LocalSink(MessageSynchronizer enclosingInstance, PostOffice po, System.Type interfaceClass)
			{
				InitBlock(enclosingInstance);
				fSink = new MessageSink(po, interfaceClass, this);
			}
			
			public virtual void  close()
			{
				fSink.close();
			}
			
			public virtual Address getAddress()
			{
				return fSink.getAddress();
			}
			
			public virtual object rawMethodHandler(MethodInfo method, int interfaceVersion, object[] params_Renamed)
			{
				// Calls arriving while no one is subscribed are dropped, not queued. The method
				// always returns null, since stream calls have no result.
				if (Enclosing_Instance.fIsPublishing)
				{
					Enclosing_Instance.sendData(method, params_Renamed);
				}
				return null;
			}

			/// <summary>
			/// Returns itself, so every publisher reaching the sink is served by this same handler.
			/// </summary>
			public virtual IMessageSink sinkPublisherStarted(Address address)
			{
				/* oddly -- we would like to start synchronizing the original data at this point */
				return this;
			}
			
			public virtual void  sinkPublisherStopped(Address address)
			{
			}
		}
		
		/// <summary> Constructor, instantiates the synchronizer for the specified
		/// interface on the specified postoffice.
		/// 
		/// </summary>
		/// <param name="po">the postoffice to register this service on
		/// </param>
		/// <param name="interfaceClass">the interface from which to name messages
		/// </param>
		public MessageSynchronizer(PostOffice po, System.Type interfaceClass):base(po, interfaceClass)
		{
			// The sink is created after the base constructor, so the publisher side is fully set
			// up before any call can arrive.
			fLocalSink = new LocalSink(this, po, interfaceClass);
		}
		
		/// <summary> The close method of the MessageSynchronizer class shall close the local sink.  This call
		/// overrides operation of the super class <code>MessageStreamPublisher</code>.</summary>
		public override void  close()
		{
			// The sink is closed first, so no further calls are republished while the base class
			// sends its close message to subscribers.
			fLocalSink.close();
			base.close();
		}
		
		/// <summary> Accessor method for the SinkAddress of this MessageSynchronizer.
		/// 
		/// </summary>
		/// <returns> the assigned Address of the synchronizer
		/// </returns>
		public virtual Address getSinkAddress()
		{
			return fLocalSink.getAddress();
		}
		
		protected internal override void  startPublishing()
		{
			fIsPublishing = true;
		}
		
		protected internal override void  stopPublishing()
		{
			fIsPublishing = false;
		}
		
		protected internal override object replyToSubscription()
		{
			// Subscribers receive the sink address in reply, which is where they send calls to be
			// synchronized.
			return fLocalSink.getAddress();
		}
		
		/// <summary> Overrides the function in MessageStreamPublisher this class extends.
		/// Since the MessageSynchronizer class contains a raw Sink, the
		/// transmission of a SubscriberFinished message is unnecessary for operation
		/// of the MessageSynchronizer.
		/// 
		/// </summary>
		public override void  SubscriptionsFinished()
		{
		}
	}
}
