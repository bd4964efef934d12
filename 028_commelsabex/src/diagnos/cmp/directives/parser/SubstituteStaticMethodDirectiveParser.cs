/*
 * Parses SubstituteStaticMethod: into a SubstituteStaticMethodDirective from two method
 * references. The schema policy resolves each one as a fully qualified name with descriptor.
 */
namespace com.melsabex.diagnos.cmp.directives.parser;

using com.melsabex.util.classfile;
using com.melsabex.util.text;

public sealed class SubstituteStaticMethodDirectiveParser : AInternalDirectiveParser {

  public override int getArgumentCount() {
    return 2;
  }

  public override string getDirectiveKeyword() {
    return "SubstituteStaticMethod:";
  }

  public override IDirective parseDirective(IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber) {
    FullyQualifiedMethodName sourceMethod = schemaPolicy.getFullyQualifiedMethodNameWithDescriptor(arguments[0]);
    // Unlike SubstituteResultIfFlaggedDirectiveParser, both sides here use the fully qualified
    // form, so index 0 is parsed exactly the same way as index 1.
    FullyQualifiedMethodName replacementMethod = schemaPolicy.getFullyQualifiedMethodNameWithDescriptor(arguments[1]);
    return new SubstituteStaticMethodDirective(source, lineNumber, sourceMethod, replacementMethod);
  }
}
