/*
 * Parses SubstituteClassIfFlagged: into a class substitution tied to a flag. The flag comes first,
 * then the source class, then the replacement class.
 */
namespace com.melsabex.diagnos.cmp.directives.parser;

using com.melsabex.util.classfile;

public sealed class SubstituteClassIfFlaggedDirectiveParser : AInternalDirectiveParser {

  public override int getArgumentCount() {
    return 3;
  }

  public override string getDirectiveKeyword() {
    return "SubstituteClassIfFlagged:";
  }

  public override IDirective parseDirective(IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber) {
    // Because the flag comes before the classes, each class index is one higher than in
    // SubstituteClassDirectiveParser.
    FlagName flagName = FlagName.getFlagName(arguments[0]);
    IClassName sourceClass = schemaPolicy.getClassName(arguments[1]);
    IClassName replacementClass = schemaPolicy.getClassName(arguments[2]);
    return new SubstituteClassIfFlaggedDirective(source, lineNumber, flagName, sourceClass, replacementClass);
  }
}
