/*
 * Provides two shared string constants: a temporary label prefix and a tracer name.
 */
namespace com.melsabex.introscope.agent.transformer.dynamic
{

	public struct IDynamicInstrumentationService_Fields
	{
    public static readonly string kTemporaryLabelPrefix = "@Temporary Label Prefix@";
		public static readonly string kDynamicBlamePointTracer = "DynamicBlamePointTracer";
	}
}
