/*
 * Parses a TraceOneMethodWithParametersIfCorba: line, which carries no class name, into a
 * directive. The directive is made from a schema-resolved method name, a tracer name and the
 * threshold text.
 */
namespace com.melsabex.diagnos.cmp.directives.parser
{
	using com.melsabex.util.classfile;
	using ILocalizableMessage = com.melsabex.util.text.ILocalizableMessage;
	using FormattedLocalizableMessage = com.melsabex.util.text.FormattedLocalizableMessage;

	/// <summary>
	/// TraceOneMethodWithParametersIfCorbaDirectiveParser accepts the syntax
	/// 
	///   TraceOneMethodWithParametersIfCorba: method-name, tracer-name, threshold
	///   
	/// and produces a TraceOneMethodWithParametersIfCorbaDirective.</summary>

	public sealed class TraceOneMethodWithParametersIfCorbaDirectiveParser : ASingleDirectiveParser
	{
		public override int getArgumentCount()
		{
			return 3;
		}

		public override string getDirectiveKeyword()
		{
			return "TraceOneMethodWithParametersIfCorba:";
		}

		public override ILocalizableMessage getHelpMessage(string keyword)
		{
			return new FormattedLocalizableMessage("Diagnos_Parsing_Expected_Syntax_Help_Message", new FormattedLocalizableMessage("Diagnos_Parsing_Method_Tracer_Name_Arguments_Syntax_Key", getDirectiveKeyword()));
		}

		public override IDirective parseDirective(IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber)
		{
			// Positions are 0 method, 1 tracer and 2 threshold, with the same layout and help key
			// as TraceOneMethodIfCorba:. Fewer than three arguments throw
			// IndexOutOfRangeException, and the threshold string reaches the directive untouched.
			IMethodName methodName = schemaPolicy.getMethodName(arguments[0]);
			TracerName tracerName = TracerName.getTracerName(arguments[1]);
			string thresholdString = arguments[2];

			return new TraceOneMethodWithParametersIfCorbaDirective(source, lineNumber, methodName, tracerName, thresholdString);
		}
	}
}
