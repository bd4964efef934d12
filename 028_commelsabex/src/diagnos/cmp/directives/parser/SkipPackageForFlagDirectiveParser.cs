/*
 * Builds a SkipPackageForFlagDirective from two arguments, a package name resolved by the schema
 * policy and a flag name. Either the SkipPackageForFlag: or the SkipNamespaceForFlag: spelling is
 * accepted.
 */
namespace com.melsabex.diagnos.cmp.directives.parser;

using com.melsabex.util.classfile;
using com.melsabex.util.text;

public sealed class SkipPackageForFlagDirectiveParser : AAliasedDirectiveParser {

  public override int getArgumentCount() {
    return 2;
  }

  public override string[] getDirectiveKeywords() {
    return new string[] { "SkipPackageForFlag:", "SkipNamespaceForFlag:" };
  }

  public override ILocalizableMessage getHelpMessage(string keyword) {
    return new FormattedLocalizableMessage("Diagnos_Parsing_Expected_Syntax_Help_Message", new FormattedLocalizableMessage("Diagnos_Parsing_Package_Flag_Arguments_Syntax_Key", keyword));
  }

  public override IDirective parseDirective(IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber) {
    // Argument order is fixed, with index 0 the package and index 1 the flag. Text that swaps them
    // would have the flag string resolved as a package name, and the reverse.
    IPackageName packageName = schemaPolicy.getPackageName(arguments[0]);
    FlagName flagName = FlagName.getFlagName(arguments[1]);
    return new SkipPackageForFlagDirective(source, lineNumber, packageName, flagName);
  }
}
