/*
 * Turns the four arguments of a TraceOneMethodOfClass: line into a directive object. The class and
 * method names are resolved through the caller's schema policy, the tracer name through
 * TracerName.getTracerName, and the threshold is passed on as raw text without being parsed.
 */
namespace com.melsabex.diagnos.cmp.directives.parser
{
	using com.melsabex.util.classfile;
	using ILocalizableMessage = com.melsabex.util.text.ILocalizableMessage;
	using FormattedLocalizableMessage = com.melsabex.util.text.FormattedLocalizableMessage;

	/// <summary>
	/// TraceOneMethodExactClassDirectiveParser accepts the syntax
	/// 
	///   TraceOneMethodOfClass: class-name, method-name, tracer-name, threshold
	///   
	/// and produces a TraceOneMethodExactClassDirective</summary>

	public sealed class TraceOneMethodExactClassDirectiveParser : ASingleDirectiveParser
	{
		public override int getArgumentCount()
		{
			return 4;
		}

		public override string getDirectiveKeyword()
		{
			return "TraceOneMethodOfClass:";
		}

		public override ILocalizableMessage getHelpMessage(string keyword)
		{
			return new FormattedLocalizableMessage("Diagnos_Parsing_Expected_Syntax_Help_Message", new FormattedLocalizableMessage("Diagnos_Parsing_Class_Method_Tracer_Name_Arguments_Syntax_Key", getDirectiveKeyword()));
		}

		/// <summary>
		/// Indexes arguments 0 to 3 with no length check, so an array shorter than four throws
		/// IndexOutOfRangeException. Source and lineNumber are carried into the directive
		/// unchanged.
		/// </summary>
		public override IDirective parseDirective(IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber)
		{
			IClassName cname = schemaPolicy.getClassName(arguments[0]);
			IMethodName mname = schemaPolicy.getMethodName(arguments[1]);
			TracerName tname = TracerName.getTracerName(arguments[2]);
			string thresholdString = arguments[3];

			return new TraceOneMethodExactClassDirective(source, lineNumber, cname, mname, tname, thresholdString);
		}
	}
}
