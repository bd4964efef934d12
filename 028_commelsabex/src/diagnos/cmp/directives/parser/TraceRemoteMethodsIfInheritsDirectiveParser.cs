/*
 * Parses a TraceRemoteMethodsIfInherits: line into a directive. The directive is built from a
 * class name resolved through the schema policy, a tracer name and a threshold kept as text. This
 * parser shares its help key with TraceRemoteMethodsOfClass:.
 */
using System.Diagnostics;

namespace com.melsabex.diagnos.cmp.directives.parser
{
	using com.melsabex.util.classfile;
	using ILocalizableMessage = com.melsabex.util.text.ILocalizableMessage;
	using FormattedLocalizableMessage = com.melsabex.util.text.FormattedLocalizableMessage;

	/// <summary>
	/// TraceRemoteMethodsIfInheritsDirectiveParser accepts the syntax
	/// 
	///   TraceRemoteMethodsIfInherits: class-name, tracer-name, threshold
	///   
	/// and produces a TraceRemoteMethodsIfInheritsDirective.</summary>

	public sealed class TraceRemoteMethodsIfInheritsDirectiveParser : ASingleDirectiveParser
	{
		public override int getArgumentCount()
		{
			return 3;
		}

		public override string getDirectiveKeyword()
		{
			return "TraceRemoteMethodsIfInherits:";
		}

		public override ILocalizableMessage getHelpMessage(string keyword)
		{
			return new FormattedLocalizableMessage("Diagnos_Parsing_Expected_Syntax_Help_Message", new FormattedLocalizableMessage("Diagnos_Parsing_Class_Tracer_Name_Arguments_Syntax_Key", getDirectiveKeyword()));
		}

		public override IDirective parseDirective(IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber)
		{
			// Arguments are class, tracer and threshold at indexes 0 to 2, and fewer than three
			// throw IndexOutOfRangeException.
			IClassName cname = schemaPolicy.getClassName(arguments[0]);
			TracerName tname = TracerName.getTracerName(arguments[1]);
			// Runs only in DEBUG builds; release builds forward the tracer name without this
			// check.
			Debug.Assert(tname != null);
			string thresholdString = arguments[2];

			return new TraceRemoteMethodsIfInheritsDirective(source, lineNumber, cname, tname, thresholdString);
		}

	}

}
