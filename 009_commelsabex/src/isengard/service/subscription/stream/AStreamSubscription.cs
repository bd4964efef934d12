using System;
using com.melsabex.isengard;
using com.melsabex.isengard.messageprimitives;
using com.melsabex.isengard.messageprimitives.service;
using com.melsabex.isengard.messageprimitives.stream;
using com.melsabex.isengard.postoffice;
using com.melsabex.isengard.registry;
using com.melsabex.util.exception;

namespace com.melsabex.isengard.service.subscription.stream
{

	/// <summary> This class provides some common parts of creating subscription objects.
	/// Note that the subscription pattern passed is trimmed of any leading forward
	/// slashes.  That means that a subscription pattern of
	/// <div align="center"><i>"/deltav/*"</i></div><p>
	/// is the same as a subscription pattern of
	/// <div align="center"><i>"deltav/*"</i></div>
	/// </p>
	/// </summary>
	public abstract class AStreamSubscription:MessageService, IStreamSubscription, IMessageService
	{
		protected internal abstract void  newStreamAvailable(StreamSpecifier stream, RegistryEntry properties);
		
		protected internal abstract void  streamWentAway(StreamSpecifier stream, RegistryEntry properties);
		
		/// <summary>
		/// This always starts with "/stream/", whichever form the caller passed.
		/// </summary>
		private System.String fPattern;
		
		public AStreamSubscription(PostOffice po, System.String matchingPattern):base(po)
		{
			// set up the interface support 
			try
			{
				// A failure to register the interface is not expected here, so it is rethrown
				// unchecked rather than declared.
				initialize(typeof(IStreamSubscription), this);
			}
			catch (InvalidIsengardInterface e)
			{
				throw new UnexpectedExceptionError(e);
			}
			
			// trim off any leading separators
			if (matchingPattern[0] == '/')
			{
				fPattern = "/stream" + matchingPattern;
			}
			else
			{
				fPattern = "/stream/" + matchingPattern;
			}
		}
		
		// IStreamSubscription implementation method
		public virtual void  removeSubscription()
		{
			// Removal is best-effort: connection and service failures are swallowed, so this never
			// throws them to the caller.
			try
			{
				IStreamSubscriptionService svc = (IStreamSubscriptionService) MessageServiceFactory.getService(getPostOffice(), typeof(IStreamSubscriptionService));
				svc.unsubscribeToStream(getAddress());
			}
			catch (ConnectionException)
			{
			}
			catch (ServiceException)
			{
            }
		}
		
		// IRegistrySubscription client entry method
		public void StreamAvailable(System.String streamName, RegistryEntry properties)
		{
			// properties must not be null, because its address identifies the stream alongside the
			// name.
			newStreamAvailable(new StreamSpecifier(streamName, properties.getAddress()), properties);
		}
		
		// IRegistrySubscription client entry method
        public void StreamUnavailable(System.String streamName, RegistryEntry properties)
		{
			streamWentAway(new StreamSpecifier(streamName, properties.getAddress()), properties);
		}
		
        /// <summary> Called by subclasses after the properties are set up
        /// and we're ready to hear about stream events.
        /// </summary>
        protected internal virtual void activateSubscription()
        {
            IStreamSubscriptionService svc;
            try
            {
                // Only the service lookup is wrapped; exceptions from subscribeToStream below
                // reach the caller.
                svc = (IStreamSubscriptionService)MessageServiceFactory.getService(getPostOffice(), typeof(IStreamSubscriptionService));
            }
            catch (ServiceException e)
            {
                throw new UnexpectedExceptionError(e);
            }

            // Call this only after subclass state is ready, because stream events can arrive as
            // soon as the subscription is registered.
            svc.subscribeToStream(fPattern, getAddress());
        }

        public static IStreamSubscription getInterface(PostOffice po, Address address)
        {
            return (IStreamSubscription)MessageServiceFactory.getService(po, typeof(IStreamSubscription), address);
        }
    }
}
