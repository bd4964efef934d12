/*
 * Registry subscription for streams matching a pattern. It forwards stream appearance and
 * disappearance to its BeanActivator, which passes them on to the bean. It starts listening as
 * soon as it is constructed, so creating it is enough to begin receiving events.
 */
using com.melsabex.dotnetglue.java.util;
using com.melsabex.isengard.messageprimitives.stream;
using com.melsabex.util.feedback;
using com.melsabex.isengard.service.subscription.stream;
using com.melsabex.isengard.postoffice;
using com.melsabex.isengard.registry;

namespace com.melsabex.isengard.container
{
	class BeanStreamSubscription : AStreamSubscription
	{
		private BeanActivator fBean;
		
		public BeanStreamSubscription(PostOffice po, string matchingPattern, BeanActivator bean) : base(po, matchingPattern)
		{
			fBean = bean;
			activateSubscription();
		}
		
		protected internal override void newStreamAvailable(StreamSpecifier stream, RegistryEntry properties)
		{
			fBean.newStreamAvailable(stream, properties);
		}
		
		protected internal override void streamWentAway(StreamSpecifier stream, RegistryEntry properties)
		{
			fBean.streamWentAway(stream, properties);
		}
	}
}
