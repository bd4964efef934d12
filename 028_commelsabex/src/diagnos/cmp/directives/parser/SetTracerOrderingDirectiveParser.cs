using com.melsabex.util.classfile;

namespace com.melsabex.diagnos.cmp.directives.parser
{
    /// <summary>
    /// This class is intended to parse a syntax in the form:
    /// 
    ///     SetTracerOrdering:namingTracer, 5
    /// 
    /// These are used to adjust the ordering in which tracers get applied around
    /// a given business method.
    /// </summary>
    public sealed class SetTracerOrderingDirectiveParser : AInternalDirectiveParser
    {
        public override int getArgumentCount()
        {
            // Tracer name, then ordering.
            return 2;
        }

        public override string getDirectiveKeyword()
        {
            return "SetTracerOrdering:";
        }

        public override IDirective parseDirective( IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber )
        {
            TracerName tracerName = TracerName.getTracerName(arguments[0]);
            // The ordering arrives as text, such as the 5 in the example. The inherited
            // integerArgument converts it before the directive is built.
            int ordering = integerArgument(arguments[1]);
            return new SetTracerOrderingDirective( source, lineNumber, tracerName, ordering );
        }
    }
}
