/*
 * Directive that defines an aggregate flag from two other flags. applyToSettings first rejects an
 * aggregate flag whose tracer group is already an aggregate, throwing a ValidationException that
 * names the flag, the source and the line. It then sets operator code 2 on the aggregate group and
 * adds the groups of both named flags as dependencies. It differs from the intersection directive
 * only in that operator code.
 */
using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.util.text;
using com.melsabex.util.validate;
namespace com.melsabex.diagnos.cmp.directives
{
	public sealed class IdentifyTwoFlagUnionAsAggregateFlagDirective : ADirective
	{
		private FlagName fFlagName1;
		private FlagName fFlagName2;
		private FlagName fAggregateFlagName;
		public IdentifyTwoFlagUnionAsAggregateFlagDirective(string source, int lineNumber, FlagName flagName1, FlagName flagName2, FlagName aggregateFlagName)
			: base(source, lineNumber)
		{
			fFlagName1 = flagName1;
			fFlagName2 = flagName2;
			fAggregateFlagName = aggregateFlagName;
		}
		/// <exception cref="com.wily.util.validate.ValidationException"></exception>
		private void validateParameters(CompilerSettingsBuilder builder)
		{
			// The line number as text, for the error message.
			string line_string = getLineNumber().ToString() ?? "";
			TracerGroupBuilder agg_group = builder.getTracerGroupBuilder(getAggregateFlagName());
			if (agg_group.isAggregate())
			{
				throw new com.melsabex.util.validate.ValidationException(new com.melsabex.util.text.FormattedLocalizableMessage("Diagnos_Exception_Parsing_Already_Aggregate_Flag_Key", getAggregateFlagName().ToString(), getSource(), line_string));
			}
		}
		private FlagName getFlagName1()
		{
			return fFlagName1;
		}
		private FlagName getFlagName2()
		{
			return fFlagName2;
		}
		private FlagName getAggregateFlagName()
		{
			return fAggregateFlagName;
		}
		protected internal override void applyToSettings(CompilerSettingsBuilder builder)
		{
			// Runs before the operator or any dependency is set, so a rejected directive adds
			// neither.
			validateParameters(builder);
			TracerGroupBuilder tracer_group1 = builder.getTracerGroupBuilder(getFlagName1());
			TracerGroupBuilder tracer_group2 = builder.getTracerGroupBuilder(getFlagName2());
			TracerGroupBuilder agg_tracer_group = builder.getTracerGroupBuilder(getAggregateFlagName());
			agg_tracer_group.setOperator(2);
			// Dependencies are added in order, flag one then flag two.
			agg_tracer_group.addFlagDependency(tracer_group1);
			agg_tracer_group.addFlagDependency(tracer_group2);
		}
	}
}
