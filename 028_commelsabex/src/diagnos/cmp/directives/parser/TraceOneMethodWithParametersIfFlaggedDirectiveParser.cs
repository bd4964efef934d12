/*
 * Builds a directive from a TraceOneMethodWithParametersIfFlagged: line whose four arguments are
 * flag, method, tracer and threshold. Only the method name goes through the schema policy; the
 * flag and tracer use their static lookups and the threshold stays text.
 */
using System.Diagnostics;

namespace com.melsabex.diagnos.cmp.directives.parser
{
	using com.melsabex.util.classfile;
	using ILocalizableMessage = com.melsabex.util.text.ILocalizableMessage;
	using FormattedLocalizableMessage = com.melsabex.util.text.FormattedLocalizableMessage;

	/// <summary>
	/// TraceOneMethodWithParametersIfFlaggedDirectiveParser accepts the syntax
	/// 
	///   TraceOneMethodWithParametersIfFlagged: flag-name, method-name, tracer-name, threshold
	///   
	/// and produces a TraceOneMethodWithParametersIfFlaggedDirective.</summary>

	public sealed class TraceOneMethodWithParametersIfFlaggedDirectiveParser : ASingleDirectiveParser
	{
		public override int getArgumentCount()
		{
			return 4;
		}

		public override string getDirectiveKeyword()
		{
			return "TraceOneMethodWithParametersIfFlagged:";
		}

		public override ILocalizableMessage getHelpMessage(string keyword)
		{
			return new FormattedLocalizableMessage("Diagnos_Parsing_Expected_Syntax_Help_Message", new FormattedLocalizableMessage("Diagnos_Parsing_Flag_Method_Tracer_Name_Arguments_Syntax_Key", getDirectiveKeyword()));
		}

		public override IDirective parseDirective(IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber)
		{
			// The flag is read from index 0 before the method at index 1. At least four entries
			// are required, since the array is indexed without a length check.
			FlagName flagName = FlagName.getFlagName(arguments[0]);
			IMethodName methodName = schemaPolicy.getMethodName(arguments[1]);

			TracerName tracerName = TracerName.getTracerName(arguments[2]);
			// Active only in DEBUG builds; in release builds the tracer name is passed on as
			// returned.
			Debug.Assert(tracerName != null);
			string thresholdString = arguments[3];

			return new TraceOneMethodWithParametersIfFlaggedDirective(source, lineNumber, flagName, methodName, tracerName, thresholdString);
		}
	}

}
