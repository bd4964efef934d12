/*
 * Works like the unflagged static field substitution parser but adds a leading flag, which gives
 * four positions: flag, source field, replacement field and signature.
 */
namespace com.melsabex.diagnos.cmp.directives.parser;

using com.melsabex.util.classfile;
using com.melsabex.util.text;

public sealed class SubstituteStaticFieldIfFlaggedDirectiveParser : AInternalDirectiveParser {

  public override int getArgumentCount() {
    return 4;
  }

  public override string getDirectiveKeyword() {
    return "SubstituteStaticFieldIfFlagged:";
  }

  public override IDirective parseDirective(IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber) {
    FlagName flagName = FlagName.getFlagName(arguments[0]);
    // The signature, now at index 3, is resolved before either field because both field lookups
    // take it. For example, arguments {f, a, b, s} pair fields a and b under signature s with flag
    // f.
    ISlotSignature signature = schemaPolicy.getSlotSignature(arguments[3]);
    FullyQualifiedFieldName sourceField = schemaPolicy.getFullyQualifiedFieldNameWithDescriptor(arguments[1], signature);
    FullyQualifiedFieldName replacementField = schemaPolicy.getFullyQualifiedFieldNameWithDescriptor(arguments[2], signature);
    return new SubstituteStaticFieldIfFlaggedDirective(source, lineNumber, flagName, sourceField, replacementField);
  }
}
