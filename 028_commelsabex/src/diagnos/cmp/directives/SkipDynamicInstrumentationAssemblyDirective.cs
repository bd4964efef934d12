/*
 * When applied, passes one container name to the filter builder's
 * skipDynamicInstrumentationContainer. This is a different method from the skipContainer called by
 * SkipAssemblyDirective.
 */
using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.util.classfile;
using com.melsabex.util.text;

namespace com.melsabex.diagnos.cmp.directives
{
	public sealed class SkipDynamicInstrumentationAssemblyDirective : ADirective
	{
		private IContainerName fContainerName;
		public SkipDynamicInstrumentationAssemblyDirective(string source, int lineNumber, IContainerName containerName) : base(source, lineNumber)
		{
			fContainerName = containerName;
		}
		private IContainerName getContainerName()
		{
			return fContainerName;
		}
		protected internal override void applyToSettings(CompilerSettingsBuilder builder)
		{
			builder.getFilterBuilder().skipDynamicInstrumentationContainer(getContainerName());
		}
	}
}
