/*
 * Parses a three-argument form into the same NoticeFieldAssignmentIfFlaggedDirective that the
 * two-argument field-assignment parser builds, adding a second flag name taken from the third
 * argument.
 */
using com.melsabex.util.classfile;

namespace com.melsabex.diagnos.cmp.directives.parser
{
    public sealed class NoticeScopedFieldAssignmentIfFlaggedDirectiveParser : AInternalDirectiveParser
    {
        public override int getArgumentCount()
        {
            return 3;
        }

        public override string getDirectiveKeyword()
        {
            return "NoticeScopedFieldAssignmentIfFlagged:";
        }

        public override IDirective parseDirective( IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber )
        {
            FlagName flagName = FlagName.getFlagName(arguments[0]);
            // Arguments are read by position: flag name, class name resolved through the schema
            // policy, then the extra flag name.
            return new NoticeFieldAssignmentIfFlaggedDirective(source, lineNumber, flagName, schemaPolicy.getClassName(arguments[1] ),
                                                                       FlagName.getFlagName(arguments[2] ));
        }
    }
}
