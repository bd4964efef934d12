/*
 * Parses a TraceRemoteMethodsOfClass: line into a directive. No method name is taken, only a class
 * name resolved through the schema policy, a tracer name and the threshold text.
 */
namespace com.melsabex.diagnos.cmp.directives.parser
{
	using com.melsabex.util.classfile;
	using ILocalizableMessage = com.melsabex.util.text.ILocalizableMessage;
	using FormattedLocalizableMessage = com.melsabex.util.text.FormattedLocalizableMessage;

	/// <summary>
	/// TraceRemoteMethodsExactClassDirectiveParser accepts the syntax
	/// 
	///   TraceRemoteMethodsOfClass: class-name, tracer-name, threshold
	///   
	/// and produces a TraceRemoteMethodsExactClassDirective</summary>

	public sealed class TraceRemoteMethodsExactClassDirectiveParser : ASingleDirectiveParser
	{
		public override int getArgumentCount()
		{
			return 3;
		}

		public override string getDirectiveKeyword()
		{
			return "TraceRemoteMethodsOfClass:";
		}

		public override ILocalizableMessage getHelpMessage(string keyword)
		{
			return new FormattedLocalizableMessage("Diagnos_Parsing_Expected_Syntax_Help_Message", new FormattedLocalizableMessage("Diagnos_Parsing_Class_Tracer_Name_Arguments_Syntax_Key", getDirectiveKeyword()));
		}

		public override IDirective parseDirective(IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber)
		{
			// Index 0 is the class, 1 the tracer and 2 the threshold, so "C, T, 10" forwards
			// threshold "10". Fewer than three arguments throw IndexOutOfRangeException, and
			// source and lineNumber go into the directive unchanged.
			IClassName cname = schemaPolicy.getClassName(arguments[0]);
			TracerName tname = TracerName.getTracerName(arguments[1]);
			string thresholdString = arguments[2];

			return new TraceRemoteMethodsExactClassDirective(source, lineNumber, cname, tname, thresholdString);
		}

	}

}
