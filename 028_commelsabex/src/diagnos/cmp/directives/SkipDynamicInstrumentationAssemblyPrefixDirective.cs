/*
 * When applied, registers a container prefix through the filter builder's
 * skipDynamicInstrumentationContainerPrefix. This is separate from the skipContainerPrefix used by
 * SkipAssemblyPrefixDirective.
 */
using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.util.classfile;
using com.melsabex.util.text;

namespace com.melsabex.diagnos.cmp.directives
{
	public sealed class SkipDynamicInstrumentationAssemblyPrefixDirective : ADirective
	{
		private IContainerPrefix fContainerPrefix;
		public SkipDynamicInstrumentationAssemblyPrefixDirective(string source, int lineNumber, IContainerPrefix containerPrefix) : base(source, lineNumber)
		{
			fContainerPrefix = containerPrefix;
		}
		private IContainerPrefix getContainerPrefix()
		{
			return fContainerPrefix;
		}
		protected internal override void applyToSettings(CompilerSettingsBuilder builder)
		{
			builder.getFilterBuilder().skipDynamicInstrumentationContainerPrefix(getContainerPrefix());
		}
	}
}
