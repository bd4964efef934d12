/*
 * Parses a four-argument directive, spelled TraceAnnotatedMethodsIfFlagged: or
 * TraceAttributeMarkedMethodsIfFlagged:, into a TraceAnnotatedMethodsIfFlaggedDirective. The
 * result carries a flag, a class, a tracer name and a message.
 */
namespace com.melsabex.diagnos.cmp.directives.parser;

using com.melsabex.util.classfile;
using com.melsabex.util.text;

public sealed class TraceAnnotatedMethodsIfFlaggedDirectiveParser : AAliasedDirectiveParser {

  public override int getArgumentCount() {
    return 4;
  }

  public override string[] getDirectiveKeywords() {
    return new string[] { "TraceAnnotatedMethodsIfFlagged:", "TraceAttributeMarkedMethodsIfFlagged:" };
  }

  public override ILocalizableMessage getHelpMessage(string keyword) {
    // The help is built from the keyword passed in, so it shows whichever alias the caller
    // supplies.
    return new FormattedLocalizableMessage("Diagnos_Parsing_Expected_Syntax_Help_Message", new FormattedLocalizableMessage("Diagnos_Parsing_Flag_Class_Tracer_Name_Arguments_Syntax_Key", keyword));
  }

  public override IDirective parseDirective(IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber) {
    FlagName flagName = FlagName.getFlagName(arguments[0]);
    // The class is at index 1, between the flag and the tracer. This moves the tracer and message
    // to indexes 2 and 3, compared with the three-argument flagged parsers.
    IClassName className = schemaPolicy.getClassName(arguments[1]);
    TracerName tracerName = TracerName.getTracerName(arguments[2]);
    string message = arguments[3];
    return new TraceAnnotatedMethodsIfFlaggedDirective(source, lineNumber, flagName, className, tracerName, message);
  }
}
