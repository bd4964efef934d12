/*
 * Parses SubstituteResultIfFlagged: from three arguments into a
 * SubstituteResultIfFlaggedDirective. The arguments are a flag, a method name with descriptor, and
 * a fully qualified substitution method with descriptor.
 */
namespace com.melsabex.diagnos.cmp.directives.parser;

using com.melsabex.util.classfile;

public sealed class SubstituteResultIfFlaggedDirectiveParser : AInternalDirectiveParser {

  public override int getArgumentCount() {
    return 3;
  }

  public override string getDirectiveKeyword() {
    return "SubstituteResultIfFlagged:";
  }

  public override IDirective parseDirective(IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber) {
    FlagName flagName = FlagName.getFlagName(arguments[0]);
    // The source method is resolved with getMethodNameWithDescriptor and becomes an IMethodName.
    // The substitution method uses getFullyQualifiedMethodNameWithDescriptor, so the two method
    // arguments are parsed in different forms.
    IMethodName sourceMethod = schemaPolicy.getMethodNameWithDescriptor(arguments[1]);
    FullyQualifiedMethodName substitutionMethod = schemaPolicy.getFullyQualifiedMethodNameWithDescriptor(arguments[2]);
    return new SubstituteResultIfFlaggedDirective(source, lineNumber, flagName, sourceMethod, substitutionMethod);
  }
}
