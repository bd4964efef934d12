/*
 * When applied, passes a package prefix to the filter builder's
 * skipIntelligentInstrumentationPackagePrefix. This is a different method from the
 * dynamic-instrumentation prefix call, and it involves no flag's tracer group.
 */
using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.util.classfile;
using com.melsabex.util.text;

namespace com.melsabex.diagnos.cmp.directives
{
	public sealed class SkipIntelligentInstrumentationPackagePrefixDirective : ADirective
	{
		private IPackagePrefix fPackagePrefix;
		public SkipIntelligentInstrumentationPackagePrefixDirective(string source, int lineNumber, IPackagePrefix packagePrefix) : base(source, lineNumber)
		{
			fPackagePrefix = packagePrefix;
		}
		private IPackagePrefix getPackagePrefix()
		{
			return fPackagePrefix;
		}
		protected internal override void applyToSettings(CompilerSettingsBuilder builder)
		{
			builder.getFilterBuilder().skipIntelligentInstrumentationPackagePrefix(getPackagePrefix());
		}
	}
}
