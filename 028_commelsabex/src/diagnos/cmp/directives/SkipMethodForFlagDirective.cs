/*
 * Holds a flag and a method name from one directive line, with the source and line number passed
 * to ADirective; applying it adds a method skip to the tracer group builder that the settings
 * builder returns for that flag.
 */
using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.diagnos.cmp.methodmatcher;
using com.melsabex.util.classfile;

namespace com.melsabex.diagnos.cmp.directives
{
	/// <summary>
	/// Keeps the named method out of the instrumentation of the flag's tracer group.
	/// </summary>
	public sealed class SkipMethodForFlagDirective : ADirective
	{
		private FlagName fFlagName;
		private IMethodName fMethodName;
		public SkipMethodForFlagDirective(string source, int lineNumber, FlagName flagName, IMethodName methodName) : base(source, lineNumber)
		{
			fFlagName = flagName;
			fMethodName = methodName;
		}
		private FlagName getFlagName()
		{
			return fFlagName;
		}
		private IMethodName getMethodName()
		{
			return fMethodName;
		}
		protected internal override void applyToSettings(CompilerSettingsBuilder builder)
		{
			TracerGroupBuilder tracerGroupBuilder = builder.getTracerGroupBuilder(getFlagName());
			// This uses the same NamedMethodMatcher as SkipMethodForClassDirective, but it is set
			// on this group's builder rather than on the global filter builder.
			tracerGroupBuilder.skipInstrumentationInMethod(new NamedMethodMatcher(getMethodName()));
		}
	}
}
