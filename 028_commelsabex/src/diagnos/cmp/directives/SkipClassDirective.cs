/*
 * When applied, passes one class name to the filter builder's skipClass. Unlike
 * SkipClassForFlagDirective, it involves no flag's tracer group.
 */
using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.util.classfile;
using com.melsabex.util.text;

namespace com.melsabex.diagnos.cmp.directives
{
	public sealed class SkipClassDirective : ADirective
	{
		private IClassName fClassName;
		public SkipClassDirective(string source, int lineNumber, IClassName className) : base(source, lineNumber)
		{
			fClassName = className;
		}
		private IClassName getClassName()
		{
			return fClassName;
		}
		protected internal override void applyToSettings(CompilerSettingsBuilder builder)
		{
			builder.getFilterBuilder().skipClass(getClassName());
		}
	}
}
