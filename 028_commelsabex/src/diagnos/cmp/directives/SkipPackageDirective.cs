using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.util.classfile;

namespace com.melsabex.diagnos.cmp.directives
{
	/// <summary>
	/// Removes a whole package (namespace) from instrumentation through the global filter, regardless of any flag.
	/// </summary>
	public sealed class SkipPackageDirective : ADirective
	{
		private IPackageName fPackageName;
		public SkipPackageDirective(string source, int lineNumber, IPackageName packageName) : base(source, lineNumber)
		{
			fPackageName = packageName;
		}
		private IPackageName getPackageName()
		{
			return fPackageName;
		}
		protected internal override void applyToSettings(CompilerSettingsBuilder builder)
		{
			builder.getFilterBuilder().skipPackage(getPackageName());
		}
	}
}
