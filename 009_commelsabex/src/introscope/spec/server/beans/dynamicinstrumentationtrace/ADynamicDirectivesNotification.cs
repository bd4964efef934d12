/*
 * Narrows the base notification to DynamicDirectivesResult. receiveResult ignores null results and
 * results of any other type, and forwards matching ones to the abstract typed executeOnResult.
 * getCharacterizingClass reports IDynamicDirectivesNotification.
 */
using System;

namespace com.melsabex.introscope.spec.server.beans.dynamicinstrumentationtrace
{
	using DynamicDirectivesResult = com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation.DynamicDirectivesResult;
	using DynamicInstrumentationResult = com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation.DynamicInstrumentationResult;

	public abstract class ADynamicDirectivesNotification : ABaseDINotification, IDynamicDirectivesNotification
	{

		protected internal override void receiveResult(DynamicInstrumentationResult result)
		{

			if (result != null && result is DynamicDirectivesResult)
			{
				executeOnResult((DynamicDirectivesResult) result);
			}

		}

		public abstract void executeOnResult(DynamicDirectivesResult result);

		public override Type getCharacterizingClass()
		{
			return typeof(IDynamicDirectivesNotification);
		}
	}
}
