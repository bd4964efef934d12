/*
 * Parses a TraceOneMethodWithParametersOfClass: line using the same argument layout and help key
 * as the TraceOneMethodOfClass: parser, which is class, method, tracer, threshold. The two differ
 * only in keyword and in the directive type they construct.
 */
namespace com.melsabex.diagnos.cmp.directives.parser
{
	using com.melsabex.util.classfile;
	using ILocalizableMessage = com.melsabex.util.text.ILocalizableMessage;
	using FormattedLocalizableMessage = com.melsabex.util.text.FormattedLocalizableMessage;

	/// <summary>
	/// TraceOneMethodWithParametersExactClassDirectiveParser accepts the syntax
	/// 
	///   TraceOneMethodWithParametersOfClass: class-name, method-name, tracer-name, threshold
	///   
	/// and produces a TraceOneMethodWithParametersExactClassDirective</summary>

	public sealed class TraceOneMethodWithParametersExactClassDirectiveParser : ASingleDirectiveParser
	{
		public override int getArgumentCount()
		{
			return 4;
		}

		public override string getDirectiveKeyword()
		{
			return "TraceOneMethodWithParametersOfClass:";
		}

		public override ILocalizableMessage getHelpMessage(string keyword)
		{
			return new FormattedLocalizableMessage("Diagnos_Parsing_Expected_Syntax_Help_Message", new FormattedLocalizableMessage("Diagnos_Parsing_Class_Method_Tracer_Name_Arguments_Syntax_Key", getDirectiveKeyword()));
		}

		/// <summary>
		/// Four entries are required. The array is indexed directly, so a shorter one throws
		/// IndexOutOfRangeException before any directive is built.
		/// </summary>
		public override IDirective parseDirective(IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber)
		{
			// Class and method names are resolved through the schema policy passed in by the
			// caller. The tracer comes from TracerName.getTracerName, and the threshold is not
			// parsed here.
			IClassName cname = schemaPolicy.getClassName(arguments[0]);
			IMethodName mname = schemaPolicy.getMethodName(arguments[1]);
			TracerName tracerName = TracerName.getTracerName(arguments[2]);
			string thresholdString = arguments[3];

			return new TraceOneMethodWithParametersExactClassDirective(source, lineNumber, cname, mname, tracerName, thresholdString);
		}

	}

}
