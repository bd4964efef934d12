/*
 * Narrows the base notification to MethodCallsResult. receiveResult passes only non-null results
 * of that type to the abstract typed executeOnResult, and getCharacterizingClass reports
 * IMethodCallsNotification.
 */
using System;

namespace com.melsabex.introscope.spec.server.beans.dynamicinstrumentationtrace
{
	using MethodCallsResult = com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation.MethodCallsResult;
	using DynamicInstrumentationResult = com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation.DynamicInstrumentationResult;

	public abstract class AMethodCallsNotification : ABaseDINotification, IMethodCallsNotification
	{

		protected internal override void receiveResult(DynamicInstrumentationResult result)
		{

			if (result != null && result is MethodCallsResult)
			{
				executeOnResult((MethodCallsResult) result);
			}

		}

		public abstract void executeOnResult(MethodCallsResult result);

		public override Type getCharacterizingClass()
		{
			return typeof(IMethodCallsNotification);
		}
	}
}
