/*
 * Parses TraceAllMethodsIfInherits: into a TraceAllMethodsIfInheritsDirective from a class, a
 * tracer name and a message.
 */
namespace com.melsabex.diagnos.cmp.directives.parser;

using com.melsabex.util.classfile;
using com.melsabex.util.text;

public sealed class TraceAllMethodsIfInheritsDirectiveParser : ASingleDirectiveParser {

  public override int getArgumentCount() {
    return 3;
  }

  public override string getDirectiveKeyword() {
    return "TraceAllMethodsIfInherits:";
  }

  /// <summary>
  /// Shares its help key with TraceAllMethodsExactClassDirectiveParser, since both take class,
  /// tracer and message in that order.
  /// </summary>
  public override ILocalizableMessage getHelpMessage(string keyword) {
    return new FormattedLocalizableMessage("Diagnos_Parsing_Expected_Syntax_Help_Message", new FormattedLocalizableMessage("Diagnos_Parsing_Class_Tracer_Name_Arguments_Syntax_Key", getDirectiveKeyword()));
  }

  public override IDirective parseDirective(IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber) {
    // The class at index 0 is resolved through the schema policy in the same way as the class
    // argument of TraceAllMethodsOfClass:.
    IClassName className = schemaPolicy.getClassName(arguments[0]);
    TracerName tracerName = TracerName.getTracerName(arguments[1]);
    string message = arguments[2];
    return new TraceAllMethodsIfInheritsDirective(source, lineNumber, className, tracerName, message);
  }
}
