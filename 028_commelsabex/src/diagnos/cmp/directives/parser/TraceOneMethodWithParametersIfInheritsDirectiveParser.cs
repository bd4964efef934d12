/*
 * Parses a TraceOneMethodWithParametersIfInherits: line into a directive. Class and method names
 * are resolved through the schema policy and the tracer through TracerName, and the threshold is
 * forwarded as text along with the source and line number.
 */
using System.Diagnostics;

namespace com.melsabex.diagnos.cmp.directives.parser
{
	using com.melsabex.util.classfile;
	using ILocalizableMessage = com.melsabex.util.text.ILocalizableMessage;
	using FormattedLocalizableMessage = com.melsabex.util.text.FormattedLocalizableMessage;

	/// <summary>
	/// TraceOneMethodWithParametersIfInheritsDirectiveParser accepts the syntax
	/// 
	///   TraceOneMethodWithParametersIfInherits: class-name, method-name, tracer-name, threshold
	///   
	/// and produces a TraceOneMethodWithParametersIfInheritsDirective.</summary>

	public sealed class TraceOneMethodWithParametersIfInheritsDirectiveParser : ASingleDirectiveParser
	{
		public override int getArgumentCount()
		{
			return 4;
		}

		public override string getDirectiveKeyword()
		{
			return "TraceOneMethodWithParametersIfInherits:";
		}

		public override ILocalizableMessage getHelpMessage(string keyword)
		{
			return new FormattedLocalizableMessage("Diagnos_Parsing_Expected_Syntax_Help_Message", new FormattedLocalizableMessage("Diagnos_Parsing_Class_Method_Tracer_Name_Arguments_Syntax_Key", getDirectiveKeyword()));
		}

		public override IDirective parseDirective(IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber)
		{
			// Positions 0 to 3 are class, method, tracer and threshold, so "C, m, T, 10" gives
			// threshold "10". An array of fewer than four entries throws IndexOutOfRangeException.
			IClassName cname = schemaPolicy.getClassName(arguments[0]);
			IMethodName mname = schemaPolicy.getMethodName(arguments[1]);

			TracerName tname = TracerName.getTracerName(arguments[2]);
			// The assertion disappears from builds without DEBUG defined, so it cannot be relied
			// on to stop a null tracer name.
			Debug.Assert(tname != null);
			string thresholdString = arguments[3];

			return new TraceOneMethodWithParametersIfInheritsDirective(source, lineNumber, cname, mname, tname, thresholdString);
		}
	}
}
