/*
 * Parses a TraceOneMethodIfCorba: line, which names no class, into a directive. The directive is
 * built from a method name resolved by the schema policy, a tracer name from
 * TracerName.getTracerName and the threshold text.
 */
using System.Diagnostics;

namespace com.melsabex.diagnos.cmp.directives.parser
{
	using com.melsabex.util.classfile;
	using ILocalizableMessage = com.melsabex.util.text.ILocalizableMessage;
	using FormattedLocalizableMessage = com.melsabex.util.text.FormattedLocalizableMessage;

	/// <summary>
	/// TraceOneMethodIfCorbaDirectiveParser accepts the syntax
	/// 
	///   TraceOneMethodIfCorba: method-name, tracer-name, threshold
	///   
	/// and produces a TraceOneMethodIfCorbaDirective.</summary>

	public sealed class TraceOneMethodIfCorbaDirectiveParser : ASingleDirectiveParser
	{
		public override int getArgumentCount()
		{
			return 3;
		}

		public override string getDirectiveKeyword()
		{
			return "TraceOneMethodIfCorba:";
		}

		public override ILocalizableMessage getHelpMessage(string keyword)
		{
			return new FormattedLocalizableMessage("Diagnos_Parsing_Expected_Syntax_Help_Message", new FormattedLocalizableMessage("Diagnos_Parsing_Method_Tracer_Name_Arguments_Syntax_Key", getDirectiveKeyword()));
		}

		public override IDirective parseDirective(IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber)
		{
			// Argument 0 is the method, 1 the tracer and 2 the threshold. An array with fewer than
			// three entries throws IndexOutOfRangeException here.
			IMethodName methodName = schemaPolicy.getMethodName(arguments[0]);
			TracerName tracerName = TracerName.getTracerName(arguments[1]);
			// Debug.Assert is compiled only in DEBUG builds, so a release build performs no check
			// and hands on whatever getTracerName returned.
			Debug.Assert(tracerName != null);
			string thresholdString = arguments[2];

			return new TraceOneMethodIfCorbaDirective(source, lineNumber, methodName, tracerName, thresholdString);
		}

	}

}
