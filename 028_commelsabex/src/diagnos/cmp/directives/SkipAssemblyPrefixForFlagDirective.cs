/*
 * Ties a container-prefix skip to a single flag rather than to the filter builder.
 */
using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.util.classfile;

namespace com.melsabex.diagnos.cmp.directives
{
	public sealed class SkipAssemblyPrefixForFlagDirective : ADirective
	{
		private IContainerPrefix fContainerPrefix;
		private FlagName fFlagName;
		public SkipAssemblyPrefixForFlagDirective(string source, int lineNumber, IContainerPrefix containerPrefix, FlagName flagName) : base(source, lineNumber)
		{
			fContainerPrefix = containerPrefix;
			fFlagName = flagName;
		}
		private IContainerPrefix getContainerPrefix()
		{
			return fContainerPrefix;
		}
		private FlagName getFlagName()
		{
			return fFlagName;
		}
		protected internal override void applyToSettings(CompilerSettingsBuilder builder)
		{
			// The flag's tracer group builder is fetched at apply time, and the prefix goes to its
			// skipInstrumentationInContainerPrefix.
			TracerGroupBuilder tracerGroupBuilder = builder.getTracerGroupBuilder(getFlagName());
			tracerGroupBuilder.skipInstrumentationInContainerPrefix(getContainerPrefix());
		}
	}
}
