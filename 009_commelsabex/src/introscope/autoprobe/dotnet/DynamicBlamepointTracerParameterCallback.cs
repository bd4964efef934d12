/*
 * Adds fixed dynamic-instrumentation entries to an invocation's parameter map, marking it dynamic
 * and temporary and naming the tracer BlamepointTracer with fixed group and label values; the
 * invocation data itself is not read.
 */
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation;

namespace com.melsabex.introscope.autoprobe.dotnet
{
	public class DynamicBlamepointTracerParameterCallback: com.melsabex.introscope.agent.trace.IInvocationDataParameterCallback
	{
		#region IInvocationDataParameterCallback Members
		
		public void  IInvocationDataParameterCallback_addParameters(com.melsabex.introscope.agent.trace.InvocationData data, com.melsabex.dotnetglue.java.util.MapGlue parameters)
		{
			// All values are stored as strings, so both flags are the text true.
			parameters.put(IDynamicInstrumentConstants_Fields.kIsDynamicKey, "true");
			parameters.put(IDynamicInstrumentConstants_Fields.kIsTemporaryKey, "true");
			parameters.put(IDynamicInstrumentConstants_Fields.kTracerNameKey, "BlamepointTracer");
			parameters.put(IDynamicInstrumentConstants_Fields.kGroupNameKey, "Group11");
			parameters.put(IDynamicInstrumentConstants_Fields.kLabelKey, "Label11");
		}
		#endregion
	}
}
