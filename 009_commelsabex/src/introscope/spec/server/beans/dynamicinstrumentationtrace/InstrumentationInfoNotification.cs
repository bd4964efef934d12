/*
 * Registers a notification with a PostOffice under IInstrumentationInfoNotification and reports
 * InstrumentationInfoResult as its result type. getInstance and the public constructor link an
 * ABaseDINotification back to this callback. getCloneInstance wraps an ICallback without that
 * link.
 */
using System;

namespace com.melsabex.introscope.spec.server.beans.dynamicinstrumentationtrace
{
	using ICallback = com.melsabex.isengard.messageprimitives.callback.ICallback;
	using PostOffice = com.melsabex.isengard.postoffice.PostOffice;
	using InstrumentationInfoResult = com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation.InstrumentationInfoResult;

	public class InstrumentationInfoNotification : BaseDINotification
	{

		private const long serialVersionUID = -4194520052797711758L;

		public InstrumentationInfoNotification()
		{
		}

		public InstrumentationInfoNotification(PostOffice po, AInstrumentationInfoNotification notification) : base(po, typeof(IInstrumentationInfoNotification), notification)
		{
		}

		private InstrumentationInfoNotification(PostOffice po, ABaseDINotification notification) : base(po, typeof(IInstrumentationInfoNotification), notification)
		{
		}

		private InstrumentationInfoNotification(PostOffice po, ICallback notification) : base(po, typeof(IInstrumentationInfoNotification), notification)
		{
		}

		/// <summary>
		/// The parameter is typed ABaseDINotification, so the private constructor for that type is
		/// chosen and the parent link is set.
		/// </summary>
		public static InstrumentationInfoNotification getInstance(PostOffice po, ABaseDINotification notification)
		{
			return new InstrumentationInfoNotification(po, notification);
		}

		/// <summary>
		/// The ICallback parameter selects the private ICallback constructor, which leaves the
		/// parent link unset.
		/// </summary>
		public override BaseDINotification getCloneInstance(PostOffice po, ICallback notification)
		{

			return new InstrumentationInfoNotification(po, notification);

		}

		public override Type getResultType()
		{

			return typeof(InstrumentationInfoResult);

		}

	}

}
