/*
 * Turns a TraceRemoteMethodsIfCorba: line into a directive from just two arguments, a tracer name
 * and a threshold. No class or method name is resolved.
 */
using System.Diagnostics;

namespace com.melsabex.diagnos.cmp.directives.parser
{
	using com.melsabex.util.classfile;
	using ILocalizableMessage = com.melsabex.util.text.ILocalizableMessage;
	using FormattedLocalizableMessage = com.melsabex.util.text.FormattedLocalizableMessage;

	/// <summary>
	/// TraceRemoteMethodsIfCorbaDirectiveParser accepts the syntax
	/// 
	///   TraceRemoteMethodsIfCorba: tracer-name, threshold
	///   
	/// and produces a TraceRemoteMethodsIfCorbaDirective.</summary>

	public sealed class TraceRemoteMethodsIfCorbaDirectiveParser : ASingleDirectiveParser
	{
		public override int getArgumentCount()
		{
			return 2;
		}

		public override string getDirectiveKeyword()
		{
			return "TraceRemoteMethodsIfCorba:";
		}

		public override ILocalizableMessage getHelpMessage(string keyword)
		{
			return new FormattedLocalizableMessage("Diagnos_Parsing_Expected_Syntax_Help_Message", new FormattedLocalizableMessage("Diagnos_Parsing_Tracer_Name_Arguments_Syntax_Key", getDirectiveKeyword()));
		}

		public override IDirective parseDirective(IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber)
		{
			// Index 0 is the tracer and 1 the threshold text. An array with fewer than two entries
			// throws IndexOutOfRangeException.
			TracerName tracerName = TracerName.getTracerName(arguments[0]);
			// Evaluated only in DEBUG builds; release builds forward the tracer name as returned.
			Debug.Assert(tracerName != null);
			string thresholdString = arguments[1];

			return new TraceRemoteMethodsIfCorbaDirective(source, lineNumber, tracerName, thresholdString);
		}

	}

}
