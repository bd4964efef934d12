/*
 * Parses SkipStaticMethodsForFlag:, whose single argument is a flag name, into a
 * SkipStaticMethodsForFlagDirective. Nothing is resolved through the schema policy.
 */
namespace com.melsabex.diagnos.cmp.directives.parser;

using com.melsabex.util.classfile;
using com.melsabex.util.text;

public sealed class SkipStaticMethodsForFlagDirectiveParser : ASingleDirectiveParser {

  public override int getArgumentCount() {
    return 1;
  }

  public override string getDirectiveKeyword() {
    return "SkipStaticMethodsForFlag:";
  }

  public override ILocalizableMessage getHelpMessage(string keyword) {
    // The help text reads getDirectiveKeyword() rather than the keyword parameter, so it always
    // names SkipStaticMethodsForFlag: whatever keyword is passed.
    return new FormattedLocalizableMessage("Diagnos_Parsing_Expected_Syntax_Help_Message", new FormattedLocalizableMessage("Diagnos_Parsing_Flag_Argument_Syntax_Key", getDirectiveKeyword()));
  }

  public override IDirective parseDirective(IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber) {
    FlagName flagName = FlagName.getFlagName(arguments[0]);
    return new SkipStaticMethodsForFlagDirective(source, lineNumber, flagName);
  }
}
