/*
 * When applied, fetches the tracer group builder for the stored flag name and calls
 * setChangeable(false) on it. The flag name is the directive's only state.
 */
using com.melsabex.diagnos.cmp.directives.builder;

namespace com.melsabex.diagnos.cmp.directives
{
	public sealed class MarkFlagNotToggledDirective : ADirective
	{
		private FlagName fFlagName;
		public MarkFlagNotToggledDirective(string source, int lineNumber, FlagName flagName) : base(source, lineNumber)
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
			tracerGroupBuilder.setChangeable(false);
		}
	}
}
