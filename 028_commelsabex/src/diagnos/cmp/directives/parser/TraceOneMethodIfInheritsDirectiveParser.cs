/*
 * Turns a TraceOneMethodIfInherits: line into a directive. The class and method names are resolved
 * through the caller's schema policy and the tracer through TracerName, and the threshold argument
 * is handed over as text together with the source and line number.
 */
using System.Diagnostics;

namespace com.melsabex.diagnos.cmp.directives.parser
{
	using com.melsabex.util.classfile;
	using ILocalizableMessage = com.melsabex.util.text.ILocalizableMessage;
	using FormattedLocalizableMessage = com.melsabex.util.text.FormattedLocalizableMessage;

	/// <summary>
	/// TraceOneMethodIfInheritsDirectiveParser accepts the syntax
	/// 
	///   TraceOneMethodIfInherits: class-name, method-name, tracer-name, threshold
	///   
	/// and produces a TraceOneMethodIfInheritsDirective.</summary>

	public sealed class TraceOneMethodIfInheritsDirectiveParser : ASingleDirectiveParser
	{
		public override int getArgumentCount()
		{
			return 4;
		}

		public override string getDirectiveKeyword()
		{
			return "TraceOneMethodIfInherits:";
		}

		public override ILocalizableMessage getHelpMessage(string keyword)
		{
			return new FormattedLocalizableMessage("Diagnos_Parsing_Expected_Syntax_Help_Message", new FormattedLocalizableMessage("Diagnos_Parsing_Class_Method_Tracer_Name_Arguments_Syntax_Key", getDirectiveKeyword()));
		}

		public override IDirective parseDirective(IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber)
		{
			// Arguments map by position: 0 is the class, 1 the method, 2 the tracer and 3 the
			// threshold, so "C, m, T, 10" yields threshold string "10". An array shorter than four
			// throws IndexOutOfRangeException.
			IClassName cname = schemaPolicy.getClassName(arguments[0]);
			IMethodName mname = schemaPolicy.getMethodName(arguments[1]);

			TracerName tname = TracerName.getTracerName(arguments[2]);
			// Checked only in DEBUG builds, since Debug.Assert calls are removed otherwise.
			Debug.Assert(tname != null);
			string thresholdString = arguments[3];

			return new TraceOneMethodIfInheritsDirective(source, lineNumber, cname, mname, tname, thresholdString);
		}
	}
}
