/*
 * Parses SubstituteStaticField: into a SubstituteStaticFieldDirective. The text gives a source
 * field, a replacement field and a shared slot signature, in that order.
 */
namespace com.melsabex.diagnos.cmp.directives.parser;

using com.melsabex.util.classfile;
using com.melsabex.util.text;

public sealed class SubstituteStaticFieldDirectiveParser : AInternalDirectiveParser {

  public override int getArgumentCount() {
    return 3;
  }

  public override string getDirectiveKeyword() {
    return "SubstituteStaticField:";
  }

  public override IDirective parseDirective(IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber) {
    // The signature at index 2 is parsed first because both field names are resolved against it.
    // As a result, the source and replacement fields always share one signature object.
    ISlotSignature signature = schemaPolicy.getSlotSignature(arguments[2]);
    FullyQualifiedFieldName sourceField = schemaPolicy.getFullyQualifiedFieldNameWithDescriptor(arguments[0], signature);
    FullyQualifiedFieldName replacementField = schemaPolicy.getFullyQualifiedFieldNameWithDescriptor(arguments[1], signature);
    return new SubstituteStaticFieldDirective(source, lineNumber, sourceField, replacementField);
  }
}
