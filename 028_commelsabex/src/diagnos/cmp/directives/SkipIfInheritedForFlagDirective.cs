/*
 * For one flag, skips instrumentation in classes chosen by a matcher built from a superclass name,
 * rather than in one named class.
 */
using com.melsabex.diagnos.cmp.classmatcher;
using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.util.classfile;

namespace com.melsabex.diagnos.cmp.directives
{
	public sealed class SkipIfInheritedForFlagDirective : ADirective
	{
		private IClassName fSuperClassName;
		private FlagName fFlagName;
		public SkipIfInheritedForFlagDirective(string source, int lineNumber, IClassName superClassName, FlagName flagName) : base(source, lineNumber)
		{
			fSuperClassName = superClassName;
			fFlagName = flagName;
		}
		private IClassName getSuperClassName()
		{
			return fSuperClassName;
		}
		private FlagName getFlagName()
		{
			return fFlagName;
		}
		protected internal override void applyToSettings(CompilerSettingsBuilder builder)
		{
			TracerGroupBuilder tracerGroupBuilder = builder.getTracerGroupBuilder(getFlagName());
			// A new DGInheritedClassMatcher is created on each apply and registered on the flag's
			// tracer group. The skip then covers whatever classes that matcher accepts during
			// matching.
			IClassMatcher iClassMatcher = new DGInheritedClassMatcher(getSuperClassName());
			tracerGroupBuilder.skipInstrumentationInMatchingClasses(iClassMatcher);
		}
	}
}
