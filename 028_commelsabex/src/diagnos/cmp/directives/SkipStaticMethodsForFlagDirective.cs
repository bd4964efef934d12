using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.diagnos.cmp.methodmatcher;
using com.melsabex.util.classfile;

namespace com.melsabex.diagnos.cmp.directives
{
	/// <summary>
	/// Keeps the static methods of the flag's classes out of the instrumentation of its tracer group.
	/// </summary>
	public sealed class SkipStaticMethodsForFlagDirective : ADirective
	{
		private FlagName fFlagName;
		public SkipStaticMethodsForFlagDirective(string source, int lineNumber, FlagName flagName) : base(source, lineNumber)
		{
			fFlagName = flagName;
		}
		private FlagName getFlagName()
		{
			return fFlagName;
		}
		protected internal override void applyToSettings(CompilerSettingsBuilder builder)
		{
			TracerGroupBuilder tracerGroupBuilder = builder.getTracerGroupBuilder(getFlagName());
			tracerGroupBuilder.skipInstrumentationInMethod(new StaticMethodMatcher());
		}
	}
}
