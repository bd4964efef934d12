/*
 * Registers a notification with a PostOffice under IGroupInstrumentationInfoNotification and
 * reports GroupInstrumentationInfoResult as its result type. The public constructor and
 * getInstance go through the base overload that links the notification back to this callback.
 * getCloneInstance uses the ICallback overload, which does not.
 */
using System;

namespace com.melsabex.introscope.spec.server.beans.dynamicinstrumentationtrace
{
	using ICallback = com.melsabex.isengard.messageprimitives.callback.ICallback;
	using PostOffice = com.melsabex.isengard.postoffice.PostOffice;
	using GroupInstrumentationInfoResult = com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation.GroupInstrumentationInfoResult;

	public class GroupInstrumentationInfoNotification : BaseDINotification
	{

		private const long serialVersionUID = -4194520052797711758L;

		public GroupInstrumentationInfoNotification()
		{
		}

		public GroupInstrumentationInfoNotification(PostOffice po, AGroupInstrumentationInfoNotification notification) : base(po, typeof(IGroupInstrumentationInfoNotification), notification)
		{
		}

		private GroupInstrumentationInfoNotification(PostOffice po, ICallback notification) : base(po, typeof(IGroupInstrumentationInfoNotification), notification)
		{
		}

		private GroupInstrumentationInfoNotification(PostOffice po, ABaseDINotification notification) : base(po, typeof(IGroupInstrumentationInfoNotification), notification)
		{
		}

		/// <summary>
		/// Returns a new, unlinked wrapper for the given PostOffice and callback.
		/// </summary>
		public override BaseDINotification getCloneInstance(PostOffice po, ICallback notification)
		{

			return new GroupInstrumentationInfoNotification(po, notification);

		}

		public override Type getResultType()
		{

			return typeof(GroupInstrumentationInfoResult);

		}

		/// <summary>
		/// Accepts any ABaseDINotification and registers it under
		/// IGroupInstrumentationInfoNotification.
		/// </summary>
		public static GroupInstrumentationInfoNotification getInstance(PostOffice mainPO, ABaseDINotification callback)
		{
			return new GroupInstrumentationInfoNotification(mainPO, callback);

		}

	}
}
