/*
 * When applied, passes one container name to the filter builder's skipContainer. It does not go to
 * a flag's tracer group as SkipAssemblyForFlagDirective does. The name is its only state.
 */
using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.util.classfile;
using com.melsabex.util.text;

namespace com.melsabex.diagnos.cmp.directives
{
	public sealed class SkipAssemblyDirective : ADirective
	{
		private IContainerName fContainerName;
		public SkipAssemblyDirective(string source, int lineNumber, IContainerName containerName) : base(source, lineNumber)
		{
			fContainerName = containerName;
		}
		private IContainerName getContainerName()
		{
			return fContainerName;
		}
		protected internal override void applyToSettings(CompilerSettingsBuilder builder)
		{
			builder.getFilterBuilder().skipContainer(getContainerName());
		}
	}
}
