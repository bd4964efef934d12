/*
 * Parses a one-argument skip-prefix directive, under either SkipPackagePrefix: or
 * SkipNamespacePrefix:, into a SkipPackagePrefixDirective that carries the source and line number.
 */
namespace com.melsabex.diagnos.cmp.directives.parser;

using com.melsabex.util.classfile;
using com.melsabex.util.text;

public sealed class SkipPackagePrefixDirectiveParser : AAliasedDirectiveParser {

  public override int getArgumentCount() {
    return 1;
  }

  public override string[] getDirectiveKeywords() {
    return new string[] { "SkipPackagePrefix:", "SkipNamespacePrefix:" };
  }

  public override ILocalizableMessage getHelpMessage(string keyword) {
    return new FormattedLocalizableMessage("Diagnos_Parsing_Expected_Syntax_Help_Message", new FormattedLocalizableMessage("Diagnos_Parsing_PackagePrefix_Argument_Syntax_Key", keyword));
  }

  public override IDirective parseDirective(IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber) {
    // The argument goes through getPackagePrefix rather than getPackageName. It is therefore held
    // as a prefix value, separate from the exact package name that SkipPackageDirectiveParser
    // produces.
    IPackagePrefix packagePrefix = schemaPolicy.getPackagePrefix(arguments[0]);
    return new SkipPackagePrefixDirective(source, lineNumber, packagePrefix);
  }
}
