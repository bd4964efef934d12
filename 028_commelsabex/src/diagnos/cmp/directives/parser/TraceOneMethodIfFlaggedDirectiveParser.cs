/*
 * Parses a TraceOneMethodIfFlagged: line whose flag comes first. The method name is resolved
 * through the schema policy, the flag and tracer come from their static lookups, and the threshold
 * is kept as unparsed text.
 */
using System.Diagnostics;

namespace com.melsabex.diagnos.cmp.directives.parser
{
	using com.melsabex.util.classfile;
	using ILocalizableMessage = com.melsabex.util.text.ILocalizableMessage;
	using FormattedLocalizableMessage = com.melsabex.util.text.FormattedLocalizableMessage;

	/// <summary>
	/// TraceOneMethodIfFlaggedDirectiveParser accepts the syntax
	/// 
	///   TraceOneMethodIfFlagged: flag-name, method-name, tracer-name, threshold
	///   
	/// and produces a TraceOneMethodIfFlaggedDirective.</summary>

	public sealed class TraceOneMethodIfFlaggedDirectiveParser : ASingleDirectiveParser
	{
		public override int getArgumentCount()
		{
			return 4;
		}

		public override string getDirectiveKeyword()
		{
			return "TraceOneMethodIfFlagged:";
		}

		public override ILocalizableMessage getHelpMessage(string keyword)
		{
			return new FormattedLocalizableMessage("Diagnos_Parsing_Expected_Syntax_Help_Message", new FormattedLocalizableMessage("Diagnos_Parsing_Flag_Method_Tracer_Name_Arguments_Syntax_Key", getDirectiveKeyword()));
		}

		public override IDirective parseDirective(IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber)
		{
			// The flag is at index 0, so unlike the class-based parsers the method name sits at
			// index 1. At least four arguments are needed, or the direct indexing throws
			// IndexOutOfRangeException.
			FlagName flagName = FlagName.getFlagName(arguments[0]);
			IMethodName methodName = schemaPolicy.getMethodName(arguments[1]);

			TracerName tracerName = TracerName.getTracerName(arguments[2]);
			// The assertion runs only in DEBUG builds, and release builds pass the tracer on
			// without it.
			Debug.Assert(tracerName != null);
			string thresholdString = arguments[3];

			return new TraceOneMethodIfFlaggedDirective(source, lineNumber, flagName, methodName, tracerName, thresholdString);
		}
	}

}
