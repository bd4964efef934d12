/*
 * Records an integer ordering for one tracer name in the builder's tracer class mapping when
 * applied. The value is passed through unchanged, with no range or sign check, so zero or negative
 * values reach addOrdering as given.
 */
using com.melsabex.diagnos.cmp.directives.builder;

namespace com.melsabex.diagnos.cmp.directives
{
	public sealed class SetTracerOrderingDirective : ADirective
	{
		private TracerName fTracerName;
		private int fOrdering;
		public SetTracerOrderingDirective(string source, int lineNumber, TracerName tracerName, int ordering) : base(source, lineNumber)
		{
			fTracerName = tracerName;
			fOrdering = ordering;
		}
		private TracerName getTracerName()
		{
			return fTracerName;
		}
		private int getOrdering()
		{
			return fOrdering;
		}
		protected internal override void applyToSettings(CompilerSettingsBuilder builder)
		{
			builder.getTracerClassMapping().addOrdering(getTracerName(), getOrdering());
		}
	}
}
