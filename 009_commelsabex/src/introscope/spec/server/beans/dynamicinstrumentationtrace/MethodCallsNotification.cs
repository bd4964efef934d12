/*
 * Registers a notification with a PostOffice under IMethodCallsNotification and reports
 * MethodCallsResult as its result type. The public constructor and getInstance link the wrapped
 * ABaseDINotification back to this callback. getCloneInstance builds an unlinked wrapper for
 * another PostOffice.
 */
using System;

namespace com.melsabex.introscope.spec.server.beans.dynamicinstrumentationtrace
{
	using ICallback = com.melsabex.isengard.messageprimitives.callback.ICallback;
	using PostOffice = com.melsabex.isengard.postoffice.PostOffice;
	using MethodCallsResult = com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation.MethodCallsResult;

	public class MethodCallsNotification : BaseDINotification
	{

		private const long serialVersionUID = -4194520052797711758L;

		public MethodCallsNotification()
		{
		}

		public MethodCallsNotification(PostOffice po, AMethodCallsNotification notification) : base(po, typeof(IMethodCallsNotification), notification)
		{
		}

		private MethodCallsNotification(PostOffice po, ICallback notification) : base(po, typeof(IMethodCallsNotification), notification)
		{
		}

		private MethodCallsNotification(PostOffice po, ABaseDINotification notification) : base(po, typeof(IMethodCallsNotification), notification)
		{
		}

		public override BaseDINotification getCloneInstance(PostOffice po, ICallback notification)
		{

			return new MethodCallsNotification(po, notification);

		}

		public override Type getResultType()
		{

			return typeof(MethodCallsResult);

		}

		/// <summary>
		/// Accepts any ABaseDINotification and always registers it under IMethodCallsNotification.
		/// </summary>
		public static MethodCallsNotification getInstance(PostOffice po, ABaseDINotification notification)
		{
			return new MethodCallsNotification(po, notification);

		}

	}
}
