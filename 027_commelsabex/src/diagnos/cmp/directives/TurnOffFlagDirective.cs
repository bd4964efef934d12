/*
 * A directive that, when applied, locks the tracer group for its flag as disabled. It exports
 * itself as a flag entry with enabled set to false and every other optional argument null.
 */
namespace com.melsabex.diagnos.cmp.directives
{
	using System;
	using com.melsabex.diagnos.cmp.directives.builder;

	public sealed class TurnOffFlagDirective : ADirective, IExportableDirective
	{
		private FlagName fFlagName;

		public TurnOffFlagDirective(System.String source, int lineNumber, FlagName flagName) : base(source, lineNumber)
		{
			fFlagName = flagName;
		}

		private FlagName getFlagName()
		{
			return fFlagName;
		}

		protected internal override void applyToSettings(CompilerSettingsBuilder builder)
		{
			TracerGroupBuilder aTracerGroupBuilder = builder.getTracerGroupBuilder(getFlagName());
			aTracerGroupBuilder.lockDisabled();
		}

		public void IExportableDirective_export(IExportDirectiveCallback callback)
		{
            // The false in eighth position is the only argument that differs from the turn-on
            // directive's export.
            callback.export(getSource(), getFlagName(), null, null, null, null, null, false, null, null);
		}
	}
}
