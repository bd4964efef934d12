/*
 * Parses TraceAllMethodsWithThresholdIfFlagged: from a flag, a tracer name, a message and a
 * threshold into a TraceAllMethodsWithThresholdIfFlaggedDirective.
 */
namespace com.melsabex.diagnos.cmp.directives.parser;

using com.melsabex.util.classfile;
using com.melsabex.util.text;

public sealed class TraceAllMethodsWithThresholdIfFlaggedDirectiveParser : ASingleDirectiveParser {

  public override int getArgumentCount() {
    return 4;
  }

  public override string getDirectiveKeyword() {
    return "TraceAllMethodsWithThresholdIfFlagged:";
  }

  public override ILocalizableMessage getHelpMessage(string keyword) {
    // Uses the same help key as the other flagged threshold parsers and always cites
    // getDirectiveKeyword(), not the passed keyword.
    return new FormattedLocalizableMessage("Diagnos_Parsing_Expected_Syntax_Help_Message", new FormattedLocalizableMessage("Diagnos_Parsing_Flag_Tracer_Name_Threshold_Arguments_Syntax_Key", getDirectiveKeyword()));
  }

  public override IDirective parseDirective(IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber) {
    FlagName flagName = FlagName.getFlagName(arguments[0]);
    TracerName tracerName = TracerName.getTracerName(arguments[1]);
    string message = arguments[2];
    // Index 3 is converted before the directive is constructed, so the directive receives an int
    // rather than the raw text.
    int ccnThreshold = nonNegativeIntegerArgument(arguments[3]);
    return new TraceAllMethodsWithThresholdIfFlaggedDirective(source, lineNumber, flagName, tracerName, message, ccnThreshold);
  }
}
