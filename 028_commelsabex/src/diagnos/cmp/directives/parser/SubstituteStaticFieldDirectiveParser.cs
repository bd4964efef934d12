namespace com.melsabex.diagnos.cmp.directives.parser;

using com.melsabex.util.classfile;
using com.melsabex.util.text;

/// <summary>
/// Swaps static fields; both field names share one signature, which is given last.
/// </summary>
public sealed class SubstituteStaticFieldDirectiveParser : AInternalDirectiveParser {

  public override int getArgumentCount() {
    return 3;
  }

  public override string getDirectiveKeyword() {
    return "SubstituteStaticField:";
  }

  /// <summary>
  /// The signature in arguments[2] is parsed first because both field names need it to be resolved.
  /// </summary>
  public override IDirective parseDirective(IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber) {
    ISlotSignature val = schemaPolicy.getSlotSignature(arguments[2]);
    FullyQualifiedFieldName val2 = schemaPolicy.getFullyQualifiedFieldNameWithDescriptor(arguments[0], val);
    FullyQualifiedFieldName val3 = schemaPolicy.getFullyQualifiedFieldNameWithDescriptor(arguments[1], val);
    return new SubstituteStaticFieldDirective(source, lineNumber, val2, val3);
  }
}
