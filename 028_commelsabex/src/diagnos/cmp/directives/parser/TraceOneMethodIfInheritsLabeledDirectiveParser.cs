/*
 * Builds a directive from six arguments. Class and method names come from the schema policy,
 * tracer and flag names come from their static lookups, and the label and threshold are stored
 * exactly as given.
 */
namespace com.melsabex.diagnos.cmp.directives.parser
{
	using com.melsabex.util.classfile;
	using ILocalizableMessage = com.melsabex.util.text.ILocalizableMessage;
	using FormattedLocalizableMessage = com.melsabex.util.text.FormattedLocalizableMessage;

	/// <summary>
	/// TraceOneMethodIfInheritsLabeledDirectiveParser accepts the syntax
	/// 
	///   TraceOneMethodWithLabelIfInherits: class-name, method-name, label-name, flag-name, tracer-name, threshold
	///   
	/// and produces a TraceOneMethodIfInheritsLabeledDirective
	/// </summary>
	public sealed class TraceOneMethodIfInheritsLabeledDirectiveParser : ASingleDirectiveParser
	{
		public override int getArgumentCount()
		{
			return 6;
		}

		public override string getDirectiveKeyword()
		{
			return "TraceOneMethodWithLabelIfInherits:";
		}

		public override ILocalizableMessage getHelpMessage(string keyword)
		{
			return new FormattedLocalizableMessage("Diagnos_Parsing_Expected_Syntax_Help_Message", new FormattedLocalizableMessage("Diagnos_Parsing_Class_Method_Tracer_Name_Arguments_Syntax_Key", getDirectiveKeyword()));
		}

		public override IDirective parseDirective(IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber)
		{

			IClassName cname = schemaPolicy.getClassName(arguments[0]);
			IMethodName mname = schemaPolicy.getMethodName(arguments[1]);

			// Reads out of textual order to match the constructor: index 4 is the tracer and 5 the
			// threshold, then 2 the label and 3 the flag. So "C, m, L, F, T, 5" passes label "L"
			// and flag "F" after threshold "5". Fewer than six entries throw
			// IndexOutOfRangeException.
			TracerName tname = TracerName.getTracerName(arguments[4]);
			string thresholdString = arguments[5];
			string label = arguments[2];
			FlagName label_flag_name = FlagName.getFlagName(arguments[3]);

			return new TraceOneMethodIfInheritsLabeledDirective(source, lineNumber, cname, mname, tname, thresholdString, label, label_flag_name);
		}
	}
}
