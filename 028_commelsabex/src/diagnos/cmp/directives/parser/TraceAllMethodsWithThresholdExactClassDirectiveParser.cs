/*
 * Parses TraceAllMethodsWithThresholdOfClass: from a class, a tracer name, a message and a
 * threshold into a TraceAllMethodsWithThresholdExactClassDirective.
 */
namespace com.melsabex.diagnos.cmp.directives.parser;

using com.melsabex.util.classfile;
using com.melsabex.util.text;

public sealed class TraceAllMethodsWithThresholdExactClassDirectiveParser : ASingleDirectiveParser {

  public override int getArgumentCount() {
    return 4;
  }

  public override string getDirectiveKeyword() {
    return "TraceAllMethodsWithThresholdOfClass:";
  }

  public override ILocalizableMessage getHelpMessage(string keyword) {
    return new FormattedLocalizableMessage("Diagnos_Parsing_Expected_Syntax_Help_Message", new FormattedLocalizableMessage("Diagnos_Parsing_Class_Tracer_Name_Threshold_Arguments_Syntax_Key", getDirectiveKeyword()));
  }

  public override IDirective parseDirective(IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber) {
    IClassName className = schemaPolicy.getClassName(arguments[0]);
    TracerName tracerName = TracerName.getTracerName(arguments[1]);
    string message = arguments[2];
    // The threshold is last, at index 3, and is converted by the inherited
    // nonNegativeIntegerArgument. The three earlier positions match TraceAllMethodsOfClass:, so
    // both directives take the same leading arguments.
    int ccnThreshold = nonNegativeIntegerArgument(arguments[3]);
    return new TraceAllMethodsWithThresholdExactClassDirective(source, lineNumber, className, tracerName, message, ccnThreshold);
  }
}
