/*
 * Registers a notification with a PostOffice under IDynamicInstrumentationNotification and reports
 * DynamicInstrumentationResult as its result type. The public constructor and getInstance wrap an
 * ABaseDINotification and link it back to this callback. getCloneInstance wraps a plain ICallback
 * and does not link it.
 */
using System;

namespace com.melsabex.introscope.spec.server.beans.dynamicinstrumentationtrace
{
	using ICallback = com.melsabex.isengard.messageprimitives.callback.ICallback;
	using PostOffice = com.melsabex.isengard.postoffice.PostOffice;
	using DynamicInstrumentationResult = com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation.DynamicInstrumentationResult;

	public class DynamicInstrumentationNotification : BaseDINotification
	{
		private const long serialVersionUID = -4194520052797711758L;

		public DynamicInstrumentationNotification()
		{
		}

		/// <summary>
		/// The typed argument reaches the base overload for ABaseDINotification, which sets the
		/// parent callback link.
		/// </summary>
		public DynamicInstrumentationNotification(PostOffice po, ADynamicInstrumentationNotification notification) : base(po, typeof(IDynamicInstrumentationNotification), notification)
		{
		}

		/// <summary>
		/// This overload registers under IDynamicInstrumentationNotification, as does the public
		/// constructor.
		/// </summary>
		private DynamicInstrumentationNotification(PostOffice po, ICallback notification) : base(po, typeof(IDynamicInstrumentationNotification), notification)
		{
		}

		private DynamicInstrumentationNotification(PostOffice po, ABaseDINotification notification) : base(po, typeof(IDynamicInstrumentationNotification), notification)
		{
		}

		/// <summary>
		/// Produces the unlinked form, built through the private ICallback constructor.
		/// </summary>
		public override BaseDINotification getCloneInstance(PostOffice po, ICallback notification)
		{

			return new DynamicInstrumentationNotification(po, notification);

		}

		public override Type getResultType()
		{

			return typeof(DynamicInstrumentationResult);

		}

		/// <summary>
		/// Takes any ABaseDINotification. The interface used for registration is fixed here
		/// whatever the notification's own characterizing class is.
		/// </summary>
		public static DynamicInstrumentationNotification getInstance(PostOffice mainPO, ABaseDINotification callback)
		{
			return new DynamicInstrumentationNotification(mainPO, callback);

		}

	}
}
