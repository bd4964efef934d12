/*
 * Narrows the base notification to GroupInstrumentationInfoResult. Null results and results of
 * other types are dropped in receiveResult, and matching ones go to the abstract typed
 * executeOnResult. getCharacterizingClass reports IGroupInstrumentationInfoNotification.
 */
using System;

namespace com.melsabex.introscope.spec.server.beans.dynamicinstrumentationtrace
{
	using GroupInstrumentationInfoResult = com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation.GroupInstrumentationInfoResult;
	using DynamicInstrumentationResult = com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation.DynamicInstrumentationResult;

	public abstract class AGroupInstrumentationInfoNotification : ABaseDINotification, IGroupInstrumentationInfoNotification
	{

		protected internal override void receiveResult(DynamicInstrumentationResult result)
		{

			// A dropped result is still checked by the base executeOnResult, which closes the
			// notification if it is the last result.
			if (result != null && result is GroupInstrumentationInfoResult)
			{
				executeOnResult((GroupInstrumentationInfoResult) result);
			}

		}

		public abstract void executeOnResult(GroupInstrumentationInfoResult result);
		public override Type getCharacterizingClass()
		{
			return typeof(IGroupInstrumentationInfoNotification);
		}
	}
}
