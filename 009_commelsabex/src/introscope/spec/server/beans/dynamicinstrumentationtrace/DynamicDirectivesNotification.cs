/*
 * Registers a notification with a PostOffice under IDynamicDirectivesNotification and reports
 * DynamicDirectivesResult as its result type. Instances come from the public constructor, from
 * getInstance or, for another PostOffice, from getCloneInstance.
 */
using System;

namespace com.melsabex.introscope.spec.server.beans.dynamicinstrumentationtrace
{
	using ICallback = com.melsabex.isengard.messageprimitives.callback.ICallback;
	using PostOffice = com.melsabex.isengard.postoffice.PostOffice;
	using DynamicDirectivesResult = com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation.DynamicDirectivesResult;

	public class DynamicDirectivesNotification : BaseDINotification
	{

		private const long serialVersionUID = -4194520052797711758L;

		public DynamicDirectivesNotification()
		{
		}

		/// <summary>
		/// An ADynamicDirectivesNotification matches the base overload that takes
		/// ABaseDINotification, so the parent callback link is set here.
		/// </summary>
		public DynamicDirectivesNotification(PostOffice po, ADynamicDirectivesNotification notification) : base(po, typeof(IDynamicDirectivesNotification), notification)
		{
		}

		/// <summary>
		/// The ICallback argument routes to the protected base constructor, which leaves the parent
		/// link unset.
		/// </summary>
		private DynamicDirectivesNotification(PostOffice po, ICallback notification) : base(po, typeof(IDynamicDirectivesNotification), notification)
		{
		}

		private DynamicDirectivesNotification(PostOffice po, ABaseDINotification notification) : base(po, typeof(IDynamicDirectivesNotification), notification)
		{
		}

		/// <summary>
		/// Builds a new wrapper for the given PostOffice and callback under the same interface,
		/// without linking a parent.
		/// </summary>
		public override BaseDINotification getCloneInstance(PostOffice po, ICallback notification)
		{

			return new DynamicDirectivesNotification(po, notification);

		}

		public override Type getResultType()
		{

			return typeof(DynamicDirectivesResult);

		}

		/// <summary>
		/// Accepts any ABaseDINotification, not only a directives one, and still registers it under
		/// IDynamicDirectivesNotification.
		/// </summary>
		public static DynamicDirectivesNotification getInstance(PostOffice mainPO, ABaseDINotification callback)
		{
			return new DynamicDirectivesNotification(mainPO, callback);

		}

	}
}
