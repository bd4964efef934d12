/*
 * Carries one key-and-value pair for a named tracer and adds it to the builder's tracer class
 * mapping when applied.
 */
using com.melsabex.diagnos.cmp.directives.builder;

namespace com.melsabex.diagnos.cmp.directives
{
	public sealed class SetTracerParameterDirective : ADirective
	{
		private TracerName fTracerName;
		private string fParameterKey;
		private string fParameterValue;
		public SetTracerParameterDirective(string source, int lineNumber, TracerName tracerName, string parameterKey, string parameterValue) : base(source, lineNumber)
		{
			fTracerName = tracerName;
			fParameterKey = parameterKey;
			fParameterValue = parameterValue;
		}
		private TracerName getTracerName()
		{
			return fTracerName;
		}
		private string getParameterKey()
		{
			return fParameterKey;
		}
		private string getParameterValue()
		{
			return fParameterValue;
		}
		protected internal override void applyToSettings(CompilerSettingsBuilder builder)
		{
			// Key and value pass through as given to the constructor. This class does no trimming
			// and no null or empty check, so addParameter alone decides how duplicates or blanks
			// are handled.
			builder.getTracerClassMapping().addParameter(getTracerName(), getParameterKey(), getParameterValue());
		}
	}
}
