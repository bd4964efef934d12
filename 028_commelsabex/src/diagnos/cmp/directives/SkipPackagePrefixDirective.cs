using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.util.classfile;

namespace com.melsabex.diagnos.cmp.directives
{
	/// <summary>
	/// Globally skips every package (namespace) whose name starts with the given prefix.
	/// </summary>
	public sealed class SkipPackagePrefixDirective : ADirective
	{
		private IPackagePrefix fPackagePrefix;
		public SkipPackagePrefixDirective(string source, int lineNumber, IPackagePrefix packagePrefix) : base(source, lineNumber)
		{
			fPackagePrefix = packagePrefix;
		}
		private IPackagePrefix getPackagePrefix()
		{
			return fPackagePrefix;
		}
		protected internal override void applyToSettings(CompilerSettingsBuilder builder)
		{
			builder.getFilterBuilder().skipPackagePrefix(getPackagePrefix());
		}
	}
}
