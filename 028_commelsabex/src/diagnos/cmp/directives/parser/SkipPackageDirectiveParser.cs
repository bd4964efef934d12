/*
 * Turns a skip-package directive with one argument into a SkipPackageDirective. It accepts either
 * the SkipPackage: or the SkipNamespace: keyword, resolves the package name through the supplied
 * schema policy, and keeps the source and line number with the result.
 */
namespace com.melsabex.diagnos.cmp.directives.parser;

using com.melsabex.util.classfile;
using com.melsabex.util.text;

public sealed class SkipPackageDirectiveParser : AAliasedDirectiveParser {

  public override int getArgumentCount() {
    return 1;
  }

  public override string[] getDirectiveKeywords() {
    return new string[] { "SkipPackage:", "SkipNamespace:" };
  }

  public override ILocalizableMessage getHelpMessage(string keyword) {
    return new FormattedLocalizableMessage("Diagnos_Parsing_Expected_Syntax_Help_Message", new FormattedLocalizableMessage("Diagnos_Parsing_Package_Argument_Syntax_Key", keyword));
  }

  public override IDirective parseDirective(IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber) {
    // Both keywords give the same directive type, since the keyword parameter is not read here;
    // arguments {"x"} always become the package name for "x".
    IPackageName packageName = schemaPolicy.getPackageName(arguments[0]);
    return new SkipPackageDirective(source, lineNumber, packageName);
  }
}
