/*
 * Holds a package name and a flag from one directive line. Applying it asks the settings builder
 * for that flag's tracer group builder and registers a package skip only on that group.
 */
using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.util.classfile;

namespace com.melsabex.diagnos.cmp.directives
{
	/// <summary>
	/// Keeps one package (namespace) out of the instrumentation of the flag's tracer group.
	/// </summary>
	public sealed class SkipPackageForFlagDirective : ADirective
	{
		private IPackageName fPackageName;
		private FlagName fFlagName;
		public SkipPackageForFlagDirective(string source, int lineNumber, IPackageName packageName, FlagName flagName) : base(source, lineNumber)
		{
			fPackageName = packageName;
			fFlagName = flagName;
		}
		private IPackageName getPackageName()
		{
			return fPackageName;
		}
		private FlagName getFlagName()
		{
			return fFlagName;
		}
		protected internal override void applyToSettings(CompilerSettingsBuilder builder)
		{
			TracerGroupBuilder tracerGroupBuilder = builder.getTracerGroupBuilder(getFlagName());
			// This skips one exact package. SkipPackagePrefixForFlagDirective does the same for
			// every name that starts with a prefix.
			tracerGroupBuilder.skipInstrumentationInPackage(getPackageName());
		}
	}
}
