/*
 * Parses TraceAllMethodsWithParametersIfFlagged: from a flag, a tracer name and a message into a
 * TraceAllMethodsWithParametersIfFlaggedDirective. It derives from the aliased base although it
 * lists only one keyword, and unlike most parsers here it is not sealed.
 */
namespace com.melsabex.diagnos.cmp.directives.parser;

using com.melsabex.util.classfile;
using com.melsabex.util.text;

public class TraceAllMethodsWithParametersIfFlaggedDirectiveParser : AAliasedDirectiveParser {

  public override int getArgumentCount() {
    return 3;
  }

  public override string[] getDirectiveKeywords() {
    return new string[] { "TraceAllMethodsWithParametersIfFlagged:" };
  }

  public override ILocalizableMessage getHelpMessage(string keyword) {
    // Unlike the single-keyword parsers, this help message is built from the keyword argument
    // passed in.
    return new FormattedLocalizableMessage("Diagnos_Parsing_Expected_Syntax_Help_Message", new FormattedLocalizableMessage("Diagnos_Parsing_Flag_Class_Tracer_Name_Arguments_Syntax_Key", keyword));
  }

  public override IDirective parseDirective(IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber) {
    // No argument here selects parameter tracing. The arguments match
    // TraceAllMethodsIfFlaggedDirectiveParser, and only the directive type built differs.
    FlagName flagName = FlagName.getFlagName(arguments[0]);
    TracerName tracerName = TracerName.getTracerName(arguments[1]);
    string message = arguments[2];
    return new TraceAllMethodsWithParametersIfFlaggedDirective(source, lineNumber, flagName, tracerName, message);
  }
}
