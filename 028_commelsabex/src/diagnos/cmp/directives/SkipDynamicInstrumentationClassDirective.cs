/*
 * When applied, passes one class name to the filter builder's skipDynamicInstrumentationClass.
 * This is a separate call from the skipClass used by SkipClassDirective.
 */
using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.util.classfile;
using com.melsabex.util.text;

namespace com.melsabex.diagnos.cmp.directives
{
	public sealed class SkipDynamicInstrumentationClassDirective : ADirective
	{
		private IClassName fClassName;
		public SkipDynamicInstrumentationClassDirective(string source, int lineNumber, IClassName className) : base(source, lineNumber)
		{
			fClassName = className;
		}
		private IClassName getClassName()
		{
			return fClassName;
		}
		protected internal override void applyToSettings(CompilerSettingsBuilder builder)
		{
			builder.getFilterBuilder().skipDynamicInstrumentationClass(getClassName());
		}
	}
}
