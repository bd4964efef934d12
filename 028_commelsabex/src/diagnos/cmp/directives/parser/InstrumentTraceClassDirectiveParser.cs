using com.melsabex.util.classfile;

namespace com.melsabex.diagnos.cmp.directives.parser
{
    /// <summary>
    /// This class is intended to parse a syntax in the form:
    /// 
    ///     InstrumentTraceClass:namespace.class
    /// 
    /// These are used to identify a class that should be instrumented for tracing.
    /// </summary>
	public sealed class InstrumentTraceClassDirectiveParser : AInternalDirectiveParser
	{
		public override int getArgumentCount()
		{
			return 1;
		}

		public override string getDirectiveKeyword()
		{
			return "InstrumentTraceClass:";
		}

		public override IDirective parseDirective( IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber )
		{
            // The only argument is resolved to a class name through the schema policy before the
            // directive is built.
            return new InstrumentTraceClassDirective( source, lineNumber, schemaPolicy.getClassName(arguments[0] ) );
		}
	}
}
