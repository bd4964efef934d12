/*
 * A directive that, when applied, sets the tracer group for its flag to enabled. It exports itself
 * with source, flag name and true in the eighth position, leaving every other argument null.
 */
namespace com.melsabex.diagnos.cmp.directives
{
	using System;
	using com.melsabex.diagnos.cmp.directives.builder;

	public sealed class TurnOnFlagDirective : ADirective, IExportableDirective
	{
		private FlagName fFlagName;

		public TurnOnFlagDirective(System.String source, int lineNumber, FlagName flagName) : base(source, lineNumber)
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
			// Only the enabled setting is changed here; the turn-off directive calls lockDisabled
			// instead, so the two act through different builder calls.
			aTracerGroupBuilder.setEnabled(true);
		}

		public void IExportableDirective_export(IExportDirectiveCallback callback)
		{
            callback.export(getSource(), getFlagName(), null, null, null, null, null, true, null, null);
		}
	}
}
