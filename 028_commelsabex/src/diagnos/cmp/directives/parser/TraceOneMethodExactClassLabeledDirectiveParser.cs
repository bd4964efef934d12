/*
 * Builds a directive from six arguments. Class and method names are resolved through the schema
 * policy, the tracer through TracerName and the flag through FlagName, while the label and the
 * threshold stay plain strings.
 */
namespace com.melsabex.diagnos.cmp.directives.parser
{
	using com.melsabex.util.classfile;
	using ILocalizableMessage = com.melsabex.util.text.ILocalizableMessage;
	using FormattedLocalizableMessage = com.melsabex.util.text.FormattedLocalizableMessage;

	/// <summary>
	/// TraceOneMethodExactClassLabeledDirectiveParser accepts the syntax
	/// 
	///   TraceOneMethodWithLabelOfClass: class-name, method-name, label-name, flag-name, tracer-name, threshold
	///   
	/// and produces a TraceOneMethodExactClassLabeledDirective
	/// </summary>
	public sealed class TraceOneMethodExactClassLabeledDirectiveParser : ASingleDirectiveParser
	{
		public override int getArgumentCount()
		{
			return 6;
		}

		public override string getDirectiveKeyword()
		{
			return "TraceOneMethodWithLabelOfClass:";
		}

		public override ILocalizableMessage getHelpMessage(string keyword)
		{
			return new FormattedLocalizableMessage("Diagnos_Parsing_Expected_Syntax_Help_Message", new FormattedLocalizableMessage("Diagnos_Parsing_Class_Method_Tracer_Name_Arguments_Syntax_Key", getDirectiveKeyword()));
		}

		public override IDirective parseDirective(IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber)
		{

			IClassName cname = schemaPolicy.getClassName(arguments[0]);
			IMethodName mname = schemaPolicy.getMethodName(arguments[1]);

			// The text order differs from the constructor order. For "A, m, L, F, T, 5", the
			// tracer "T" comes from index 4 and threshold "5" from index 5, then label "L" and
			// flag "F" from indexes 2 and 3 are passed last. Fewer than six entries throw
			// IndexOutOfRangeException.
			TracerName tname = TracerName.getTracerName(arguments[4]);
			string thresholdString = arguments[5];
			string label = arguments[2];
			FlagName label_flag_name = FlagName.getFlagName(arguments[3]);

			return new TraceOneMethodExactClassLabeledDirective(source, lineNumber, cname, mname, tname, thresholdString, label, label_flag_name);
		}
	}
}
