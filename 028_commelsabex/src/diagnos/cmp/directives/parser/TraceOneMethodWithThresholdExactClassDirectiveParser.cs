/*
 * Turns a TraceOneMethodWithThresholdOfClass: line into a directive. It takes the usual class,
 * method, tracer and threshold-string arguments plus a fifth, the interval. The interval is the
 * only argument converted to a number here.
 */
namespace com.melsabex.diagnos.cmp.directives.parser
{
	using com.melsabex.util.classfile;
	using ILocalizableMessage = com.melsabex.util.text.ILocalizableMessage;
	using FormattedLocalizableMessage = com.melsabex.util.text.FormattedLocalizableMessage;

	/// <summary>
	/// TraceOneMethodWithThresholdExactClassDirectiveParser accepts the syntax
	/// 
	///   TraceOneMethodWithThresholdOfClass: class-name, method-name, tracer-name, threshold-string, interval
	///   
	/// and produces a TraceOneMethodWithThresholdExactClassDirective</summary>

	public sealed class TraceOneMethodWithThresholdExactClassDirectiveParser : ASingleDirectiveParser
	{
		public override int getArgumentCount()
		{
			return 5;
		}

		public override string getDirectiveKeyword()
		{
			return "TraceOneMethodWithThresholdOfClass:";
		}

		public override ILocalizableMessage getHelpMessage(string keyword)
		{
			return new FormattedLocalizableMessage("Diagnos_Parsing_Expected_Syntax_Help_Message", new FormattedLocalizableMessage("Diagnos_Parsing_Class_Method_Tracer_Name_Threshold_Arguments_Syntax_Key", getDirectiveKeyword()));
		}

		public override IDirective parseDirective(IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber)
		{
			IClassName cname = schemaPolicy.getClassName(arguments[0]);
			IMethodName mname = schemaPolicy.getMethodName(arguments[1]);

			TracerName tname = TracerName.getTracerName(arguments[2]);
			string thresholdString = arguments[3];
			// The interval goes through the inherited nonNegativeIntegerArgument helper, while the
			// threshold at index 3 stays text. For "C, m, T, 100, 5", "100" is passed as the
			// threshold string and "5" is handed to the helper. Fewer than five arguments throw
			// IndexOutOfRangeException.
			int interval = nonNegativeIntegerArgument(arguments[4]);

			return new TraceOneMethodWithThresholdExactClassDirective(source, lineNumber, cname, mname, tname, thresholdString, interval);
		}
	}
}
