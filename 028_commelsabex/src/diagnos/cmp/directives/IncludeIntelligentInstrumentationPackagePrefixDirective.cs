/*
 * Directive that passes its stored package prefix to the filter builder's
 * includeIntelligentInstrumentationPackagePrefix when applied to a CompilerSettingsBuilder; it
 * holds nothing else apart from source and line.
 */
using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.util.classfile;
namespace com.melsabex.diagnos.cmp.directives
{
	public sealed class IncludeIntelligentInstrumentationPackagePrefixDirective : ADirective
	{
		private IPackagePrefix fPackagePrefix;
		public IncludeIntelligentInstrumentationPackagePrefixDirective(string source, int lineNumber, IPackagePrefix packagePrefix)
			: base(source, lineNumber)
		{
			fPackagePrefix = packagePrefix;
		}
		private IPackagePrefix getPackagePrefix()
		{
			return fPackagePrefix;
		}
		protected internal override void applyToSettings(CompilerSettingsBuilder builder)
		{
			builder.getFilterBuilder().includeIntelligentInstrumentationPackagePrefix(getPackagePrefix());
		}
	}
}
