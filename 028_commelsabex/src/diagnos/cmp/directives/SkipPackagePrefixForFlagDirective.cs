using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.util.classfile;

namespace com.melsabex.diagnos.cmp.directives
{
	/// <summary>
	/// Keeps every package (namespace) starting with the prefix out of the instrumentation of the flag's tracer group.
	/// </summary>
	public sealed class SkipPackagePrefixForFlagDirective : ADirective
	{
		private IPackagePrefix fPackagePrefix;
		private FlagName fFlagName;
		public SkipPackagePrefixForFlagDirective(string source, int lineNumber, IPackagePrefix packagePrefix, FlagName flagName) : base(source, lineNumber)
		{
			fPackagePrefix = packagePrefix;
			fFlagName = flagName;
		}
		private IPackagePrefix getPackagePrefix()
		{
			return fPackagePrefix;
		}
		private FlagName getFlagName()
		{
			return fFlagName;
		}
		protected internal override void applyToSettings(CompilerSettingsBuilder builder)
		{
			TracerGroupBuilder tracerGroupBuilder = builder.getTracerGroupBuilder(getFlagName());
			tracerGroupBuilder.skipInstrumentationInPackagePrefix(getPackagePrefix());
		}
	}
}
