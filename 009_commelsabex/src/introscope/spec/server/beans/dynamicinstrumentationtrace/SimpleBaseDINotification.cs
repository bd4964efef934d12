/*
 * Registers a notification under IBaseDINotification without a PostOffice. getCloneInstance and
 * getResultType both return null, so code that calls them on this type must handle null.
 */
using System;

namespace com.melsabex.introscope.spec.server.beans.dynamicinstrumentationtrace
{
	using PostOffice = com.melsabex.isengard.postoffice.PostOffice;
	using ICallback = com.melsabex.isengard.messageprimitives.callback.ICallback;

	public class SimpleBaseDINotification : BaseDINotification
	{

		public SimpleBaseDINotification(IBaseDINotification callback) : base(callback)
		{

		}
		public override BaseDINotification getCloneInstance(PostOffice po, ICallback notification)
		{
			return null;
		}

		public override Type getResultType()
		{

			return null;

		}
	}
}
