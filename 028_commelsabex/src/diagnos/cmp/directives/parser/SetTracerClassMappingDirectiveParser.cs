using com.melsabex.util.classfile;

namespace com.melsabex.diagnos.cmp.directives.parser
{
    /// <summary>
    /// This class is intended to parse a syntax in the form:
    /// 
    ///     SetTracerClassMapping:NameOfTracer, someClass, someOtherClass
    /// 
    /// These are used to "map" from a logical name to a class.  This directive is 
    /// used in config files that setup tracers.  
    /// </summary>
	public sealed class SetTracerClassMappingDirectiveParser : AInternalDirectiveParser
	{
		public override int getArgumentCount()
		{
			// Tracer name, then two classes. parseDirective reads all three indices, so this count
			// must stay at 3.
			return 3;
		}

		public override string getDirectiveKeyword()
		{
			return "SetTracerClassMapping:";
		}

		public override IDirective parseDirective( IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber )
		{
            TracerName tracerName = TracerName.getTracerName(arguments[0]);
            // Each class is resolved separately through the schema policy. Swapping arguments[1]
            // and arguments[2] changes which class the mapping points to.
            return new SetTracerClassMappingDirective( source, lineNumber, tracerName, schemaPolicy.getClassName(arguments[1] ), schemaPolicy.getClassName(arguments[2] ));
		}
	}
}
