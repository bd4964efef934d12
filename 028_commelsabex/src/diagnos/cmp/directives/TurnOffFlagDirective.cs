/*
 * Directive that switches a flag off permanently. When applied, it locks the flag's tracer group
 * builder disabled. When exported, it reports its source and flag with false in the enabled
 * position and every other optional value null.
 */
using com.melsabex.util.classfile;
using com.melsabex.util.text;
using com.melsabex.diagnos.cmp;
using com.melsabex.wilyassert;

namespace com.melsabex.diagnos.cmp.directives {
    public sealed class TurnOffFlagDirective : ADirective, IExportableDirective {
        private FlagName fFlagName;

        public TurnOffFlagDirective(string source, int lineNumber, FlagName flagName) : base(source,
            lineNumber) {
            fFlagName = flagName;
        }

        private FlagName getFlagName() {
            return fFlagName;
        }

        protected internal override void applyToSettings(directives.builder.CompilerSettingsBuilder builder) {
            var flagBuilder = builder.getTracerGroupBuilder(getFlagName());
            // lockDisabled is used rather than setEnabled(false), so the group is marked
            // locked-disabled as well as off.
            flagBuilder.lockDisabled();
        }

        public void IExportableDirective_export(IExportDirectiveCallback callback) {
            // Argument eight is the enabled value; false marks this export as turning the flag
            // off.
            callback.export(getSource(), getFlagName(), null, null, null, null, null, false, null, null);
        }
    }
}
