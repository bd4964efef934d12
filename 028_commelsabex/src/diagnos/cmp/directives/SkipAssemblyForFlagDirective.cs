/*
 * Confines a container skip to one flag by fetching that flag's tracer group builder and calling
 * skipInstrumentationInContainer on it.
 */
using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.util.classfile;

namespace com.melsabex.diagnos.cmp.directives
{
	public sealed class SkipAssemblyForFlagDirective : ADirective
	{
		private IContainerName fContainerName;
		private FlagName fFlagName;
		public SkipAssemblyForFlagDirective(string source, int lineNumber, IContainerName containerName, FlagName flagName) : base(source, lineNumber)
		{
			fContainerName = containerName;
			fFlagName = flagName;
		}
		private IContainerName getContainerName()
		{
			return fContainerName;
		}
		private FlagName getFlagName()
		{
			return fFlagName;
		}
		protected internal override void applyToSettings(CompilerSettingsBuilder builder)
		{
			// The group is looked up by flag name here, not in the constructor, so the directive
			// touches builder state only when applied.
			TracerGroupBuilder tracerGroupBuilder = builder.getTracerGroupBuilder(getFlagName());
			tracerGroupBuilder.skipInstrumentationInContainer(getContainerName());
		}
	}
}
