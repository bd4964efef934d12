/*
 * Declares the client-side stream subscription interface, whose only operation ends a
 * subscription, plus version constants for it and its service interface.
 */
using com.melsabex.isengard.messageprimitives;

namespace com.melsabex.isengard.service.subscription.stream
{
    public interface IStreamSubscription
    {
        void removeSubscription();
    }

	public struct IStreamSubscription_Fields
    {
        public readonly static int kInterfaceVersion = 1;
	}
	
	public struct IStreamSubscriptionService_Fields
    {
        public readonly static int kInterfaceVersion = 1;
	}
}
