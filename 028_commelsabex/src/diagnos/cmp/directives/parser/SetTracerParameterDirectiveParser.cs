using com.melsabex.util.classfile;
using com.melsabex.util.text;

namespace com.melsabex.diagnos.cmp.directives.parser
{
    /// <summary>
    /// This class is intended to parse a parameter in the form:
    /// 
    ///     SetTracerParameter:namingTracer, color, red
    /// 
    /// These are used to add parameters to a given tracer,
    /// which in some cases will be critical to the operation of that tracer
    /// </summary>
	public sealed class SetTracerParameterDirectiveParser : AInternalDirectiveParser
	{
		public override int getArgumentCount()
		{
			return 3;
		}

		public override string getDirectiveKeyword()
		{
			return "SetTracerParameter:";
		}

		/// <summary>
		/// Rejects the keys name and threshold, which this directive may not set. Any other key is
		/// returned unchanged.
		/// </summary>
		private string getParameterKey( string key )
		{
            // The comparison is ordinal and case-sensitive, so only these exact lower-case
            // spellings are refused.
            if (key.Equals("name"))
			{
				throw new DGParserException("cannot use the reserved '" + key + "' parameter", 
                    new FormattedLocalizableMessage( "Diagnos_Parsing_Invalid_Reserved_Tracer_Parameter_Key", key, false ));
			}

            if ( key.Equals("threshold"))
			{
				throw new DGParserException("cannot use the reserved '" + key + "' parameter",
                    new FormattedLocalizableMessage( "Diagnos_Parsing_Invalid_Reserved_Tracer_Parameter_Key", key, false ));
			}

			return key;
		}

		public override IDirective parseDirective( IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber )
		{
			TracerName tracerName = TracerName.getTracerName(arguments[0]);
			string parameterKey = getParameterKey(arguments[1]);
			// The value is passed on as raw text with no checking of its own.
			string parameterValue = arguments[2];

			// The tracer name is parsed before the key, so a bad tracer name is reported ahead of
			// a reserved key.
			return new SetTracerParameterDirective( source, lineNumber, tracerName, parameterKey, parameterValue );
		}
	}
}
