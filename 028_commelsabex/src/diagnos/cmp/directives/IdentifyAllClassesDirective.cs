/*
 * Directive that fetches the tracer group builder for its flag name from the settings builder and
 * adds a DGAllClassMatcher to it. Nothing else is stored apart from the source and line number
 * held by ADirective.
 */
using com.melsabex.diagnos.cmp.classmatcher;
using com.melsabex.diagnos.cmp.directives.builder;
namespace com.melsabex.diagnos.cmp.directives
{
	public sealed class IdentifyAllClassesDirective : ADirective
	{
		private FlagName fFlagName;
		public IdentifyAllClassesDirective(string source, int lineNumber, FlagName flagName)
			: base(source, lineNumber)
		{
			fFlagName = flagName;
		}
		private FlagName getFlagName()
		{
			return fFlagName;
		}
		protected internal override void applyToSettings(CompilerSettingsBuilder builder)
		{
			TracerGroupBuilder tracer_group = builder.getTracerGroupBuilder(getFlagName());
			tracer_group.addClassMatcher(new DGAllClassMatcher());
		}
	}
}
