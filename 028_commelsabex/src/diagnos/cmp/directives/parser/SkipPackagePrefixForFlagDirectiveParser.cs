/*
 * Parses SkipPackagePrefixForFlag: into a directive that pairs a package prefix with a flag name.
 * Unlike SkipPackagePrefixDirectiveParser, it has a single keyword and no namespace alias.
 */
namespace com.melsabex.diagnos.cmp.directives.parser;

using com.melsabex.util.classfile;
using com.melsabex.util.text;

public sealed class SkipPackagePrefixForFlagDirectiveParser : ASingleDirectiveParser {

  public override int getArgumentCount() {
    return 2;
  }

  public override string getDirectiveKeyword() {
    return "SkipPackagePrefixForFlag:";
  }

  public override ILocalizableMessage getHelpMessage(string keyword) {
    return new FormattedLocalizableMessage("Diagnos_Parsing_Expected_Syntax_Help_Message", new FormattedLocalizableMessage("Diagnos_Parsing_PackagePrefix_Flag_Arguments_Syntax_Key", keyword));
  }

  public override IDirective parseDirective(IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber) {
    // Index 0 is resolved as a prefix through the schema policy. Index 1 goes through
    // FlagName.getFlagName, which takes no policy, so only the prefix depends on the policy passed
    // in.
    IPackagePrefix packagePrefix = schemaPolicy.getPackagePrefix(arguments[0]);
    FlagName flagName = FlagName.getFlagName(arguments[1]);
    return new SkipPackagePrefixForFlagDirective(source, lineNumber, packagePrefix, flagName);
  }
}
