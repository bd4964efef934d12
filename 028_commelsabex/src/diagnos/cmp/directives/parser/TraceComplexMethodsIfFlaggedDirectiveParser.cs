/*
 * Parses TraceComplexMethodsIfFlagged: from a flag, a tracer name and a message into a
 * TraceComplexMethodsIfFlaggedDirective.
 */
namespace com.melsabex.diagnos.cmp.directives.parser;

using com.melsabex.util.classfile;
using com.melsabex.util.text;

public sealed class TraceComplexMethodsIfFlaggedDirectiveParser : ASingleDirectiveParser {

  public override int getArgumentCount() {
    return 3;
  }

  public override string getDirectiveKeyword() {
    return "TraceComplexMethodsIfFlagged:";
  }

  public override ILocalizableMessage getHelpMessage(string keyword) {
    // The help always names TraceComplexMethodsIfFlagged: because it uses getDirectiveKeyword()
    // instead of the keyword parameter.
    return new FormattedLocalizableMessage("Diagnos_Parsing_Expected_Syntax_Help_Message", new FormattedLocalizableMessage("Diagnos_Parsing_Flag_Tracer_Name_Arguments_Syntax_Key", getDirectiveKeyword()));
  }

  public override IDirective parseDirective(IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber) {
    // The layout is flag, tracer, message, identical to
    // TraceAllComplexMethodsIfFlaggedDirectiveParser, so only the directive type tells the two
    // apart.
    FlagName flagName = FlagName.getFlagName(arguments[0]);
    TracerName tracerName = TracerName.getTracerName(arguments[1]);
    string message = arguments[2];
    return new TraceComplexMethodsIfFlaggedDirective(source, lineNumber, flagName, tracerName, message);
  }
}
