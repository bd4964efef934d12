/*
 * Narrows the base notification to InstrumentationInfoResult. receiveResult forwards only non-null
 * results of that type to the abstract typed executeOnResult, and getCharacterizingClass reports
 * IInstrumentationInfoNotification.
 */
using System;

namespace com.melsabex.introscope.spec.server.beans.dynamicinstrumentationtrace
{
	using InstrumentationInfoResult = com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation.InstrumentationInfoResult;
	using DynamicInstrumentationResult = com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation.DynamicInstrumentationResult;

	public abstract class AInstrumentationInfoNotification : ABaseDINotification, IInstrumentationInfoNotification
	{

		protected internal override void receiveResult(DynamicInstrumentationResult result)
		{

			if (result != null && result is InstrumentationInfoResult)
			{
				// The cast selects the typed abstract overload. Without it the call would resolve
				// to the base executeOnResult, which calls receiveResult again.
				executeOnResult((InstrumentationInfoResult) result);
			}

		}

		public abstract void executeOnResult(InstrumentationInfoResult result);
		public override Type getCharacterizingClass()
		{
			return typeof(IInstrumentationInfoNotification);
		}
	}
}
