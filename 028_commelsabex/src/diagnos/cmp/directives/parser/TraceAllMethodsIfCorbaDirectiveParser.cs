/*
 * Parses TraceAllMethodsIfCorba:, which names no class or flag and takes only a tracer name and a
 * message, into a TraceAllMethodsIfCorbaDirective. Nothing is resolved through the schema policy.
 */
namespace com.melsabex.diagnos.cmp.directives.parser;

using com.melsabex.util.classfile;
using com.melsabex.util.text;

public sealed class TraceAllMethodsIfCorbaDirectiveParser : ASingleDirectiveParser {

  public override int getArgumentCount() {
    return 2;
  }

  public override string getDirectiveKeyword() {
    return "TraceAllMethodsIfCorba:";
  }

  public override ILocalizableMessage getHelpMessage(string keyword) {
    return new FormattedLocalizableMessage("Diagnos_Parsing_Expected_Syntax_Help_Message", new FormattedLocalizableMessage("Diagnos_Parsing_Tracer_Name_Arguments_Syntax_Key", getDirectiveKeyword()));
  }

  public override IDirective parseDirective(IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber) {
    // With only two arguments, the tracer name is at index 0, not at index 1 as in the flagged
    // trace parsers.
    TracerName tracerName = TracerName.getTracerName(arguments[0]);
    string message = arguments[1];
    return new TraceAllMethodsIfCorbaDirective(source, lineNumber, tracerName, message);
  }
}
