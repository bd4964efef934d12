/*
 * Parses TraceMatchingMethodsWithParametersIfFlagged: from a flag, a method name string, a tracer
 * name and a message into a TraceMatchingMethodsWithParametersIfFlaggedDirective. It derives from
 * the aliased base but lists only one keyword.
 */
namespace com.melsabex.diagnos.cmp.directives.parser;

using com.melsabex.util.classfile;
using com.melsabex.util.text;

public sealed class TraceMatchingMethodsWithParametersIfFlaggedDirectiveParser : AAliasedDirectiveParser {

  public override int getArgumentCount() {
    return 4;
  }

  public override string[] getDirectiveKeywords() {
    return new string[] { "TraceMatchingMethodsWithParametersIfFlagged:" };
  }

  public override ILocalizableMessage getHelpMessage(string keyword) {
    // The help is built from the passed keyword and reuses the flag-class-tracer key, although
    // index 1 here holds a method name.
    return new FormattedLocalizableMessage("Diagnos_Parsing_Expected_Syntax_Help_Message", new FormattedLocalizableMessage("Diagnos_Parsing_Flag_Class_Tracer_Name_Arguments_Syntax_Key", keyword));
  }

  public override IDirective parseDirective(IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber) {
    FlagName flagName = FlagName.getFlagName(arguments[0]);
    // Index 1 is kept as a plain string and is not resolved through the schema policy, so any
    // matching against it happens inside the directive rather than while parsing.
    string methodNameString = arguments[1];
    TracerName tracerName = TracerName.getTracerName(arguments[2]);
    string message = arguments[3];
    return new TraceMatchingMethodsWithParametersIfFlaggedDirective(source, lineNumber, flagName, methodNameString, tracerName, message);
  }
}
