/*
 * Parses TraceAllComplexMethodsIfFlagged: from a flag, a tracer name and a message into a
 * TraceAllComplexMethodsIfFlaggedDirective. Two help message methods are declared, and they build
 * identical content.
 */
namespace com.melsabex.diagnos.cmp.directives.parser;

using com.melsabex.util.classfile;
using com.melsabex.util.text;

public sealed class TraceAllComplexMethodsIfFlaggedDirectiveParser : ASingleDirectiveParser {

  public override int getArgumentCount() {
    return 3;
  }

  public override string getDirectiveKeyword() {
    return "TraceAllComplexMethodsIfFlagged:";
  }

  public override ILocalizableMessage getHelpMessage(string keyword) {
    // This overload ignores its keyword parameter and uses getDirectiveKeyword(), so the text
    // always names TraceAllComplexMethodsIfFlagged:.
    return new FormattedLocalizableMessage("Diagnos_Parsing_Expected_Syntax_Help_Message", new FormattedLocalizableMessage("Diagnos_Parsing_Flag_Tracer_Name_Arguments_Syntax_Key", getDirectiveKeyword()));
  }

  /// <summary>
  /// This parameterless overload is not an override, so it can only be called through a reference
  /// typed as this class. It returns the same message as the keyword overload.
  /// </summary>
  public ILocalizableMessage getHelpMessage() {
    return new FormattedLocalizableMessage("Diagnos_Parsing_Expected_Syntax_Help_Message", new FormattedLocalizableMessage("Diagnos_Parsing_Flag_Tracer_Name_Arguments_Syntax_Key", getDirectiveKeyword()));
  }

  public override IDirective parseDirective(IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber) {
    FlagName flagName = FlagName.getFlagName(arguments[0]);
    TracerName tracerName = TracerName.getTracerName(arguments[1]);
    // The message text at index 2 is passed to the directive as given, with no parsing.
    string message = arguments[2];
    return new TraceAllComplexMethodsIfFlaggedDirective(source, lineNumber, flagName, tracerName, message);
  }
}
