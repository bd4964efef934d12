/*
 * Records a flagged tracer over all methods but constructors. When applied, it adds a method
 * tracer built like the plain flagged one, except for a trailing true argument.
 */
using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.diagnos.cmp.tracer.builder;
using com.melsabex.diagnos.cmp.methodmatcher;
using com.melsabex.util.classfile;

namespace com.melsabex.diagnos.cmp.directives
{
	/// <summary>
	/// Traces every method but the constructors of the classes of the flag's tracer group, handing the tracer the parameters.
	/// </summary>
	public sealed class TraceAllMethodsWithParametersIfFlaggedDirective : ADirective
	{
		private FlagName fFlagName;
		private TracerName fTracerName;
		private string fNameParameter;
		/// <summary>
		/// All three values are stored as given. The flag is resolved to a group builder only in
		/// applyToSettings.
		/// </summary>
		public TraceAllMethodsWithParametersIfFlaggedDirective(string source, int lineNumber, FlagName flagName, TracerName tracerName, string nameParameter) : base(source, lineNumber)
		{
			fFlagName = flagName;
			fTracerName = tracerName;
			fNameParameter = nameParameter;
		}
		private FlagName getFlagName()
		{
			return fFlagName;
		}
		private TracerName getTracerName()
		{
			return fTracerName;
		}
		private string getNameParameter()
		{
			return fNameParameter;
		}
		protected internal override void applyToSettings(CompilerSettingsBuilder builder)
		{
			TracerGroupBuilder tracerGroupBuilder = builder.getTracerGroupBuilder(getFlagName());
			// The trailing true is what sets this directive apart from TraceAllMethodsIfFlagged,
			// which passes the same arguments without it. Removing it would make the two
			// directives build identical tracers.
			builder.addTracer(new MethodTracerBuilder(getSource(), getLineNumber(), tracerGroupBuilder.getClassMatcher(), new AllExceptConstructorsMethodMatcher(), getTracerName(), getNameParameter(), tracerGroupBuilder, true));
		}
	}
}
