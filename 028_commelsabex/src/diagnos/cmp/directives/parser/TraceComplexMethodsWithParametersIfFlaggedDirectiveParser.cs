/*
 * Parses TraceComplexMethodsWithParametersIfFlagged: from a flag, a tracer name and a message into
 * a TraceComplexMethodsWithParametersIfFlaggedDirective. Like
 * TraceAllMethodsWithParametersIfFlaggedDirectiveParser, it is not sealed.
 */
namespace com.melsabex.diagnos.cmp.directives.parser;

using com.melsabex.util.classfile;
using com.melsabex.util.text;

public class TraceComplexMethodsWithParametersIfFlaggedDirectiveParser : ASingleDirectiveParser {

  public override int getArgumentCount() {
    return 3;
  }

  public override string getDirectiveKeyword() {
    return "TraceComplexMethodsWithParametersIfFlagged:";
  }

  public override ILocalizableMessage getHelpMessage(string keyword) {
    // The help reads getDirectiveKeyword(), so the passed keyword never changes the text.
    return new FormattedLocalizableMessage("Diagnos_Parsing_Expected_Syntax_Help_Message", new FormattedLocalizableMessage("Diagnos_Parsing_Flag_Tracer_Name_Arguments_Syntax_Key", getDirectiveKeyword()));
  }

  public override IDirective parseDirective(IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber) {
    // No argument selects parameter tracing. The three positions match
    // TraceComplexMethodsIfFlaggedDirectiveParser exactly.
    FlagName flagName = FlagName.getFlagName(arguments[0]);
    TracerName tracerName = TracerName.getTracerName(arguments[1]);
    string message = arguments[2];
    return new TraceComplexMethodsWithParametersIfFlaggedDirective(source, lineNumber, flagName, tracerName, message);
  }
}
