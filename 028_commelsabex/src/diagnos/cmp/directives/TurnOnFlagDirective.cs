/*
 * Directive that turns a flag on. Applying it sets the flag's tracer group builder to enabled.
 * Exporting reports the source and flag with true in the enabled position and every other optional
 * value null.
 */
using com.melsabex.util.classfile;
using com.melsabex.util.text;
using com.melsabex.diagnos.cmp;
using com.melsabex.wilyassert;

namespace com.melsabex.diagnos.cmp.directives {
    public sealed class TurnOnFlagDirective : ADirective, IExportableDirective {
        private FlagName fFlagName;

        public TurnOnFlagDirective(string source, int lineNumber, FlagName flagName) : base(source, lineNumber) {
            fFlagName = flagName;
        }

        private FlagName getFlagName() {
            return fFlagName;
        }

        protected internal override void applyToSettings(directives.builder.CompilerSettingsBuilder builder) {
            var flagBuilder = builder.getTracerGroupBuilder(getFlagName());
            // Only the enabled state is set; any locked-disabled state the group builder may
            // already hold is left untouched here.
            flagBuilder.setEnabled(true);
        }

        public void IExportableDirective_export(IExportDirectiveCallback callback) {
            callback.export(getSource(), getFlagName(), null, null, null, null, null, true, null, null);
        }
    }
}
