/*
 * When applied, registers one package name with the filter builder through
 * skipDynamicInstrumentationPackage. The package name is the only state it keeps.
 */
using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.util.classfile;
using com.melsabex.util.text;

namespace com.melsabex.diagnos.cmp.directives
{
	public sealed class SkipDynamicInstrumentationPackageDirective : ADirective
	{
		private IPackageName fPackageName;
		public SkipDynamicInstrumentationPackageDirective(string source, int lineNumber, IPackageName packageName) : base(source, lineNumber)
		{
			fPackageName = packageName;
		}
		private IPackageName getPackageName()
		{
			return fPackageName;
		}
		protected internal override void applyToSettings(CompilerSettingsBuilder builder)
		{
			builder.getFilterBuilder().skipDynamicInstrumentationPackage(getPackageName());
		}
	}
}
