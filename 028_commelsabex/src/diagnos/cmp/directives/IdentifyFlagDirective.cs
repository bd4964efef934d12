/*
 * Directive that links two flags: it fetches the tracer group builders for the target flag and the
 * matching flag, sets operator code 3 on the target group and adds the matching group as its flag
 * dependency.
 */
using com.melsabex.diagnos.cmp.directives.builder;
namespace com.melsabex.diagnos.cmp.directives
{
	public sealed class IdentifyFlagDirective : ADirective
	{
		private FlagName fMatchingFlagName;
		private FlagName fFlagName;
		public IdentifyFlagDirective(string source, int lineNumber, FlagName matchingFlagName, FlagName flagName)
			: base(source, lineNumber)
		{
			fMatchingFlagName = matchingFlagName;
			fFlagName = flagName;
		}
		private FlagName getMatchingFlagName()
		{
			return fMatchingFlagName;
		}
		private FlagName getFlagName()
		{
			return fFlagName;
		}
		protected internal override void applyToSettings(CompilerSettingsBuilder builder)
		{
			TracerGroupBuilder tracer_group = builder.getTracerGroupBuilder(getFlagName());
			TracerGroupBuilder matching_tracer_group = builder.getTracerGroupBuilder(getMatchingFlagName());
			// The operator is set on the target group only; the matching group is left as it was.
			tracer_group.setOperator(3);
			tracer_group.addFlagDependency(matching_tracer_group);
		}
	}
}
