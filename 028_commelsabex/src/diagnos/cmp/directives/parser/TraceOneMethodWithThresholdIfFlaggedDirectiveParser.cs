/*
 * Parses a TraceOneMethodWithThresholdIfFlagged: line from five arguments. These are a flag, a
 * method name resolved through the schema policy, a tracer, a threshold string, and an interval
 * passed to the inherited nonNegativeIntegerArgument helper.
 */
using System.Diagnostics;

namespace com.melsabex.diagnos.cmp.directives.parser
{
	using com.melsabex.util.classfile;
	using ILocalizableMessage = com.melsabex.util.text.ILocalizableMessage;
	using FormattedLocalizableMessage = com.melsabex.util.text.FormattedLocalizableMessage;

	/// <summary>
	/// TraceOneMethodWithThresholdIfFlaggedDirectiveParser accepts the syntax
	/// 
	///   TraceOneMethodWithThresholdIfFlagged: flag-name, method-name, tracer-name, threshold-string, interval
	///   
	/// and produces a TraceOneMethodWithThresholdIfFlaggedDirective.</summary>

	public sealed class TraceOneMethodWithThresholdIfFlaggedDirectiveParser : ASingleDirectiveParser
	{
		public override int getArgumentCount()
		{
			return 5;
		}

		public override string getDirectiveKeyword()
		{
			return "TraceOneMethodWithThresholdIfFlagged:";
		}

		public override ILocalizableMessage getHelpMessage(string keyword)
		{
			return new FormattedLocalizableMessage("Diagnos_Parsing_Expected_Syntax_Help_Message", new FormattedLocalizableMessage("Diagnos_Parsing_Flag_Method_Tracer_Name_Threshold_Arguments_Syntax_Key", getDirectiveKeyword()));
		}

		public override IDirective parseDirective(IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber)
		{
			// The flag comes first and the method second, unlike the class-based variant where
			// index 0 is a class. An array shorter than five throws IndexOutOfRangeException.
			FlagName flagName = FlagName.getFlagName(arguments[0]);
			IMethodName methodName = schemaPolicy.getMethodName(arguments[1]);

			TracerName tracerName = TracerName.getTracerName(arguments[2]);
			// Checked only in DEBUG builds.
			Debug.Assert(tracerName != null);
			string thresholdString = arguments[3];
			// Only the interval is converted; the threshold at index 3 is forwarded as text. So
			// "F, m, T, 100, 5" passes "100" and the helper's result for "5".
			int interval = nonNegativeIntegerArgument(arguments[4]);

			return new TraceOneMethodWithThresholdIfFlaggedDirective(source, lineNumber, flagName, methodName, tracerName, thresholdString, interval);
		}

	}
}
