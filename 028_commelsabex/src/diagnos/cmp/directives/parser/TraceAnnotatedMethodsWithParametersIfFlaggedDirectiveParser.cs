/*
 * Parses a four-argument directive into a TraceAnnotatedMethodsWithParametersIfFlaggedDirective.
 * It accepts TraceAnnotatedMethodsWithParametersIfFlagged: or
 * TraceAttributeMarkedMethodsWithParametersIfFlagged:, and the arguments are a flag, a class, a
 * tracer name and a message.
 */
namespace com.melsabex.diagnos.cmp.directives.parser;

using com.melsabex.util.classfile;
using com.melsabex.util.text;

public sealed class TraceAnnotatedMethodsWithParametersIfFlaggedDirectiveParser : AAliasedDirectiveParser {

  public override int getArgumentCount() {
    return 4;
  }

  public override string[] getDirectiveKeywords() {
    return new string[] { "TraceAnnotatedMethodsWithParametersIfFlagged:", "TraceAttributeMarkedMethodsWithParametersIfFlagged:" };
  }

  public override ILocalizableMessage getHelpMessage(string keyword) {
    // The help key is the same one used by TraceAnnotatedMethodsIfFlaggedDirectiveParser, and it
    // is filled with the passed keyword so either alias appears.
    return new FormattedLocalizableMessage("Diagnos_Parsing_Expected_Syntax_Help_Message", new FormattedLocalizableMessage("Diagnos_Parsing_Flag_Class_Tracer_Name_Arguments_Syntax_Key", keyword));
  }

  public override IDirective parseDirective(IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber) {
    FlagName flagName = FlagName.getFlagName(arguments[0]);
    // The arguments are read in the same order as in
    // TraceAnnotatedMethodsIfFlaggedDirectiveParser: flag, class through the schema policy,
    // tracer, then message. Only the directive type built differs.
    IClassName className = schemaPolicy.getClassName(arguments[1]);
    TracerName tracerName = TracerName.getTracerName(arguments[2]);
    string message = arguments[3];
    return new TraceAnnotatedMethodsWithParametersIfFlaggedDirective(source, lineNumber, flagName, className, tracerName, message);
  }
}
