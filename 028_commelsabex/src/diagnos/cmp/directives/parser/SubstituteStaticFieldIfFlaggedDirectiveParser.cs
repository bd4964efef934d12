namespace com.melsabex.diagnos.cmp.directives.parser;

using com.melsabex.util.classfile;
using com.melsabex.util.text;

/// <summary>
/// The flagged form of the static field swap; it takes four arguments, with the signature last.
/// </summary>
public sealed class SubstituteStaticFieldIfFlaggedDirectiveParser : AInternalDirectiveParser {

  public override int getArgumentCount() {
    return 4;
  }

  public override string getDirectiveKeyword() {
    return "SubstituteStaticFieldIfFlagged:";
  }

  /// <summary>
  /// The signature in arguments[3] is resolved before the two field names that depend on it.
  /// </summary>
  public override IDirective parseDirective(IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber) {
    FlagName val = FlagName.getFlagName(arguments[0]);
    ISlotSignature val2 = schemaPolicy.getSlotSignature(arguments[3]);
    FullyQualifiedFieldName val3 = schemaPolicy.getFullyQualifiedFieldNameWithDescriptor(arguments[1], val2);
    FullyQualifiedFieldName val4 = schemaPolicy.getFullyQualifiedFieldNameWithDescriptor(arguments[2], val2);
    return new SubstituteStaticFieldIfFlaggedDirective(source, lineNumber, val, val3, val4);
  }
}
