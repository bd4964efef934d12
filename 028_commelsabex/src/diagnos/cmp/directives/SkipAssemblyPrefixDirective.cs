/*
 * When applied, registers a container prefix rather than a full name with the filter builder's
 * skipContainerPrefix. Unlike the ForFlag variant, it never touches a flag's tracer group.
 */
using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.util.classfile;
using com.melsabex.util.text;

namespace com.melsabex.diagnos.cmp.directives
{
	public sealed class SkipAssemblyPrefixDirective : ADirective
	{
		private IContainerPrefix fContainerPrefix;
		public SkipAssemblyPrefixDirective(string source, int lineNumber, IContainerPrefix containerPrefix) : base(source, lineNumber)
		{
			fContainerPrefix = containerPrefix;
		}
		private IContainerPrefix getContainerPrefix()
		{
			return fContainerPrefix;
		}
		protected internal override void applyToSettings(CompilerSettingsBuilder builder)
		{
			builder.getFilterBuilder().skipContainerPrefix(getContainerPrefix());
		}
	}
}
