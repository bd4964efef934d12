/*
 * Parses TraceAllMethodsIfFlagged: from a flag, a tracer name and a message into a
 * TraceAllMethodsIfFlaggedDirective.
 */
namespace com.melsabex.diagnos.cmp.directives.parser;

using com.melsabex.util.classfile;
using com.melsabex.util.text;

public sealed class TraceAllMethodsIfFlaggedDirectiveParser : ASingleDirectiveParser {

  public override int getArgumentCount() {
    return 3;
  }

  public override string getDirectiveKeyword() {
    return "TraceAllMethodsIfFlagged:";
  }

  /// <summary>
  /// The help reads getDirectiveKeyword() rather than the keyword parameter, so it always names
  /// TraceAllMethodsIfFlagged:.
  /// </summary>
  public override ILocalizableMessage getHelpMessage(string keyword) {
    return new FormattedLocalizableMessage("Diagnos_Parsing_Expected_Syntax_Help_Message", new FormattedLocalizableMessage("Diagnos_Parsing_Flag_Tracer_Name_Arguments_Syntax_Key", getDirectiveKeyword()));
  }

  public override IDirective parseDirective(IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber) {
    // The layout is flag, tracer, message, the same as in the complex-method flagged parsers. Only
    // the directive type built differs.
    FlagName flagName = FlagName.getFlagName(arguments[0]);
    TracerName tracerName = TracerName.getTracerName(arguments[1]);
    string message = arguments[2];
    return new TraceAllMethodsIfFlaggedDirective(source, lineNumber, flagName, tracerName, message);
  }
}
