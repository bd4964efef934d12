/*
 * Builds a directive from a TraceRemoteMethodsIfFlagged: line of three arguments: flag, tracer and
 * threshold. Both names come from their static lookups, and no class or method is resolved through
 * the schema policy.
 */
using System.Diagnostics;

namespace com.melsabex.diagnos.cmp.directives.parser
{
	using com.melsabex.util.classfile;
	using ILocalizableMessage = com.melsabex.util.text.ILocalizableMessage;
	using FormattedLocalizableMessage = com.melsabex.util.text.FormattedLocalizableMessage;

	/// <summary>
	/// TraceRemoteMethodsIfFlaggedDirectiveParser accepts the syntax
	/// 
	///   TraceRemoteMethodsIfFlagged: flag-name, tracer-name, threshold
	///   
	/// and produces a TraceRemoteMethodsIfFlaggedDirective.</summary>

	public sealed class TraceRemoteMethodsIfFlaggedDirectiveParser : ASingleDirectiveParser
	{
		public override int getArgumentCount()
		{
			return 3;
		}

		public override string getDirectiveKeyword()
		{
			return "TraceRemoteMethodsIfFlagged:";
		}

		public override ILocalizableMessage getHelpMessage(string keyword)
		{
			return new FormattedLocalizableMessage("Diagnos_Parsing_Expected_Syntax_Help_Message", new FormattedLocalizableMessage("Diagnos_Parsing_Flag_Tracer_Name_Arguments_Syntax_Key", getDirectiveKeyword()));
		}

		public override IDirective parseDirective(IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber)
		{
			// Position 0 is the flag, 1 the tracer and 2 the threshold, so "F, T, 10" forwards
			// threshold "10". A shorter array throws IndexOutOfRangeException.
			FlagName flagName = FlagName.getFlagName(arguments[0]);
			TracerName tracerName = TracerName.getTracerName(arguments[1]);
			// Debug.Assert is removed from builds without DEBUG, so there the tracer reaches the
			// directive as returned.
			Debug.Assert(tracerName != null);
			string thresholdString = arguments[2];

			return new TraceRemoteMethodsIfFlaggedDirective(source, lineNumber, flagName, tracerName, thresholdString);
		}

	}

}
