/*
 * Parses SubstituteStaticMethodIfFlagged:, which puts a flag in front of the two fully qualified
 * method references of SubstituteStaticMethod:, and builds a
 * SubstituteStaticMethodIfFlaggedDirective.
 */
namespace com.melsabex.diagnos.cmp.directives.parser;

using com.melsabex.util.classfile;

public sealed class SubstituteStaticMethodIfFlaggedDirectiveParser : AInternalDirectiveParser {

  public override int getArgumentCount() {
    return 3;
  }

  public override string getDirectiveKeyword() {
    return "SubstituteStaticMethodIfFlagged:";
  }

  public override IDirective parseDirective(IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber) {
    // Index 0 is the flag, index 1 the method being replaced and index 2 its replacement.
    // getArgumentCount returns 3 to match these three reads.
    FlagName flagName = FlagName.getFlagName(arguments[0]);
    FullyQualifiedMethodName sourceMethod = schemaPolicy.getFullyQualifiedMethodNameWithDescriptor(arguments[1]);
    FullyQualifiedMethodName replacementMethod = schemaPolicy.getFullyQualifiedMethodNameWithDescriptor(arguments[2]);
    return new SubstituteStaticMethodIfFlaggedDirective(source, lineNumber, flagName, sourceMethod, replacementMethod);
  }
}
