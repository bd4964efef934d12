/*
 * Parses the two-argument SubstituteClass: directive into a SubstituteClassDirective. It pairs a
 * class with its replacement, and the schema policy resolves both.
 */
namespace com.melsabex.diagnos.cmp.directives.parser;

using com.melsabex.util.classfile;

public sealed class SubstituteClassDirectiveParser : AInternalDirectiveParser {

  public override int getArgumentCount() {
    return 2;
  }

  public override string getDirectiveKeyword() {
    return "SubstituteClass:";
  }

  public override IDirective parseDirective(IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber) {
    IClassName sourceClass = schemaPolicy.getClassName(arguments[0]);
    // Index 0 is the class being replaced and index 1 is the replacement, so reversing them in the
    // text reverses the substitution.
    IClassName replacementClass = schemaPolicy.getClassName(arguments[1]);
    return new SubstituteClassDirective(source, lineNumber, sourceClass, replacementClass);
  }
}
