/*
 * Adds a fourth, numeric argument to the TraceAllComplexMethodsIfFlagged: layout, giving flag,
 * tracer name, message and threshold, and produces a
 * TraceAllComplexMethodsWithThresholdIfFlaggedDirective. The threshold is read through the
 * inherited nonNegativeIntegerArgument helper.
 */
namespace com.melsabex.diagnos.cmp.directives.parser;

using com.melsabex.util.classfile;
using com.melsabex.util.text;

public sealed class TraceAllComplexMethodsWithThresholdIfFlaggedDirectiveParser : ASingleDirectiveParser {

  public override int getArgumentCount() {
    return 4;
  }

  public override string getDirectiveKeyword() {
    return "TraceAllComplexMethodsWithThresholdIfFlagged:";
  }

  public override ILocalizableMessage getHelpMessage(string keyword) {
    return new FormattedLocalizableMessage("Diagnos_Parsing_Expected_Syntax_Help_Message", new FormattedLocalizableMessage("Diagnos_Parsing_Flag_Tracer_Name_Threshold_Arguments_Syntax_Key", getDirectiveKeyword()));
  }

  /// <summary>
  /// This overload has the same content as the keyword overload above. Neither one reads a keyword
  /// argument, so the help always cites TraceAllComplexMethodsWithThresholdIfFlagged:.
  /// </summary>
  public ILocalizableMessage getHelpMessage() {
    return new FormattedLocalizableMessage("Diagnos_Parsing_Expected_Syntax_Help_Message", new FormattedLocalizableMessage("Diagnos_Parsing_Flag_Tracer_Name_Threshold_Arguments_Syntax_Key", getDirectiveKeyword()));
  }

  public override IDirective parseDirective(IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber) {
    FlagName flagName = FlagName.getFlagName(arguments[0]);
    TracerName tracerName = TracerName.getTracerName(arguments[1]);
    string message = arguments[2];
    // Only index 3 is converted to a number; the message at index 2 stays raw text. The conversion
    // is done by nonNegativeIntegerArgument, which is declared outside this class and decides how
    // text such as "-1" is handled.
    int ccnThreshold = nonNegativeIntegerArgument(arguments[3]);
    return new TraceAllComplexMethodsWithThresholdIfFlaggedDirective(source, lineNumber, flagName, tracerName, message, ccnThreshold);
  }
}
