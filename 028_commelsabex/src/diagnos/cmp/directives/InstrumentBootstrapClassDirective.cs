/*
 * Directive that registers a class with the filter builder as an instrumentable bootstrap class,
 * in the premain or the postmain list.
 */
using com.melsabex.diagnos.cmp.directives.builder;
using com.melsabex.util.classfile;
namespace com.melsabex.diagnos.cmp.directives
{
	public sealed class InstrumentBootstrapClassDirective : ADirective
	{
		private IClassName fClassName;
		private bool fInstrumentPremain;
		public InstrumentBootstrapClassDirective(string source, int lineNumber, IClassName className, bool instrumentPremain)
			: base(source, lineNumber)
		{
			fClassName = className;
			fInstrumentPremain = instrumentPremain;
		}
		private IClassName getClassName()
		{
			return fClassName;
		}
		protected internal override void applyToSettings(CompilerSettingsBuilder builder)
		{
			// The flag given at construction picks the list: true selects premain and false
			// selects postmain, and each call adds to exactly one of them.
			if (fInstrumentPremain)
			{
				builder.getFilterBuilder().addInstrumentableBootstrapClassPremain(getClassName());
			}
			else
			{
				builder.getFilterBuilder().addInstrumentableBootstrapClassPostmain(getClassName());
			}
		}
	}
}
