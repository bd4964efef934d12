/*
 * Directive that, when applied, sets its class name as the builder's instrumentation trace class
 * through setInstrumentationTraceClass.
 */
using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.util.classfile;
namespace com.melsabex.diagnos.cmp.directives
{
	public sealed class InstrumentTraceClassDirective : ADirective
	{
		private IClassName fClassName;
		public InstrumentTraceClassDirective(string source, int lineNumber, IClassName className)
			: base(source, lineNumber)
		{
			fClassName = className;
		}
		private IClassName getClassName()
		{
			return fClassName;
		}
		protected internal override void applyToSettings(CompilerSettingsBuilder builder)
		{
			builder.setInstrumentationTraceClass(getClassName());
		}
	}
}
