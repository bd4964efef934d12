/*
 * Parses TraceAllMethodsOfClass: from a class, a tracer name and a message into a
 * TraceAllMethodsExactClassDirective. The keyword does not match the class name.
 */
namespace com.melsabex.diagnos.cmp.directives.parser;

using com.melsabex.util.classfile;
using com.melsabex.util.text;

public sealed class TraceAllMethodsExactClassDirectiveParser : ASingleDirectiveParser {

  public override int getArgumentCount() {
    return 3;
  }

  public override string getDirectiveKeyword() {
    return "TraceAllMethodsOfClass:";
  }

  public override ILocalizableMessage getHelpMessage(string keyword) {
    return new FormattedLocalizableMessage("Diagnos_Parsing_Expected_Syntax_Help_Message", new FormattedLocalizableMessage("Diagnos_Parsing_Class_Tracer_Name_Arguments_Syntax_Key", getDirectiveKeyword()));
  }

  public override IDirective parseDirective(IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber) {
    // The class at index 0 is resolved through the schema policy. The tracer name uses
    // TracerName.getTracerName and takes no policy.
    IClassName className = schemaPolicy.getClassName(arguments[0]);
    TracerName tracerName = TracerName.getTracerName(arguments[1]);
    string message = arguments[2];
    return new TraceAllMethodsExactClassDirective(source, lineNumber, className, tracerName, message);
  }
}
