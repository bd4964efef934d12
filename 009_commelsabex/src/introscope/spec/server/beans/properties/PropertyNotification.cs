/*
 * Adapts query callbacks into calls on an IPropertyNotification. Added, removed and changed
 * collections are each turned into a PropertyEvent array and sent to the same handlePropertyEvents
 * method. The handler therefore tells kinds apart by each event's state, not by which callback
 * fired. The handler field is NonSerialized, and the no-argument constructor does not set it
 * either, so such an instance has no handler and every data callback asserts against that.
 */
using System;
using com.melsabex.introscope;
using com.melsabex.isengard.ongoingquery;
using com.melsabex.wilyassert;
using com.melsabex.introscope.spec.server.beans.properties;
using com.melsabex.isengard.postoffice;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.introscope.spec.server.beans.properties
{

	public sealed class PropertyNotification:AQueryNotification
	{
		[NonSerialized]
		private IPropertyNotification fNotification;
		
		private const long serialVersionUID = 6699502148158554292L;
		
		public PropertyNotification():base()
		{
		}
		
		public PropertyNotification(PostOffice po, IPropertyNotification notification):base(po)
		{
			fNotification = notification;
		}
		
		public override void  dataAdded(CollectionGlue properties)
		{
			Assertion.melsabexAssert(properties != null);
			Assertion.melsabexAssert(fNotification != null);
			
			// The array is presized to the collection, and the cast requires every element to be a
			// PropertyEvent.
			fNotification.handlePropertyEvents((PropertyEvent[]) properties.toArray(new PropertyEvent[properties.size()]));
		}
		
		public override void  dataRemoved(CollectionGlue properties)
		{
			Assertion.melsabexAssert(properties != null);
			Assertion.melsabexAssert(fNotification != null);
			
			fNotification.handlePropertyEvents((PropertyEvent[]) properties.toArray(new PropertyEvent[properties.size()]));
		}
		
		public override void  dataChanged(CollectionGlue properties)
		{
			Assertion.melsabexAssert(properties != null);
			Assertion.melsabexAssert(fNotification != null);
			
			fNotification.handlePropertyEvents((PropertyEvent[]) properties.toArray(new PropertyEvent[properties.size()]));
		}
		
		public override void  initialMatchesFinished()
		{
		// We ignore this because the Introscope database doesn't really do an initial dump.
		}
		
		/// <summary>
		/// The empty body means reported exceptions are dropped here and never reach the handler.
		/// </summary>
		public override void  noticeException(System.Exception e)
		{
		}
	}
}
