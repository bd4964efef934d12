/*
 * Directive that fetches the tracer group builder for its flag name and adds a DGGlobClassMatcher
 * built from the stored class pattern and the class schema policy of the builder's personality.
 */
using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.diagnos.cmp.classmatcher;
namespace com.melsabex.diagnos.cmp.directives
{
	public sealed class IdentifyMatchingClassDirective : ADirective
	{
		private string fClassPattern;
		private FlagName fFlagName;
		public IdentifyMatchingClassDirective(string source, int lineNumber, string classPattern, FlagName flagName)
			: base(source, lineNumber)
		{
			fClassPattern = classPattern;
			fFlagName = flagName;
		}
		private FlagName getFlagName()
		{
			return fFlagName;
		}
		protected internal override void applyToSettings(CompilerSettingsBuilder builder)
		{
			TracerGroupBuilder tracer_group = builder.getTracerGroupBuilder(getFlagName());
			tracer_group.addClassMatcher(new DGGlobClassMatcher(fClassPattern, builder.getPersonality().getClassSchemaPolicy()));
		}
	}
}
