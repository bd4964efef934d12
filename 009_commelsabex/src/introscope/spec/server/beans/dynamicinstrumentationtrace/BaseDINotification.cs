/*
 * Post-office Callback base for dynamic-instrumentation notifications. Each subclass names its
 * result type through getResultType and can build a copy of itself for another PostOffice and
 * callback through getCloneInstance.
 */
using System;

namespace com.melsabex.introscope.spec.server.beans.dynamicinstrumentationtrace
{

	using Callback = com.melsabex.isengard.messageprimitives.callback.Callback;
	using ICallback = com.melsabex.isengard.messageprimitives.callback.ICallback;
	using PostOffice = com.melsabex.isengard.postoffice.PostOffice;

	public abstract class BaseDINotification : Callback
	{

		public BaseDINotification(PostOffice po, Type callbackInterface, ABaseDINotification notification) : base(po, callbackInterface, notification)
		{
			// Links the ABaseDINotification back to this callback, so that when the notification
			// closes after its last result it also closes this callback. Only this constructor
			// sets that link.
			notification.setParentCallback(this);
		}

		public BaseDINotification(PostOffice po, IBaseDINotification notification) : base(po, typeof(IBaseDINotification), notification)
		{
		}

		public BaseDINotification(IBaseDINotification notification) : base(typeof(IBaseDINotification), notification)
		{
		}

		/// <summary>
		/// Accepts any ICallback and sets no parent link. Subclasses use it to build their clones.
		/// </summary>
		protected internal BaseDINotification(PostOffice po, Type callbackInterface, ICallback notification) : base(po, callbackInterface, notification)
		{

		}

		public BaseDINotification()
		{
		}

		public abstract BaseDINotification getCloneInstance(PostOffice po, ICallback notification);

		public abstract Type getResultType();
	}

}
