using com.melsabex.util.classfile;

namespace com.melsabex.diagnos.cmp.directives.parser
{
    /// <summary>
    /// This class is intended to parse a syntax in the form:
    /// 
    /// 	NoticeFieldAssignmentIfFlagged:FlagName, some.class.name
    /// 
    /// These are used to identify directives from a config file where the user
    /// want to notice when a field of a certain class has been assigned.
    /// </summary>
	public sealed class NoticeFieldAssignmentIfFlaggedDirectiveParser : AInternalDirectiveParser
	{
		/// <summary>
		/// Flag first, class second. parseDirective reads arguments[0] as the flag and arguments[1]
		/// as the class.
		/// </summary>
		public override int getArgumentCount()
		{
			return 2;
		}

		public override string getDirectiveKeyword()
		{
			return "NoticeFieldAssignmentIfFlagged:";
		}

        public override IDirective parseDirective(IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber)
		{
            FlagName flagName = FlagName.getFlagName(arguments[0]);
            // This two-argument form builds the directive without a scope flag.
            // NoticeScopedFieldAssignmentIfFlagged: adds that third argument.
            return new NoticeFieldAssignmentIfFlaggedDirective(source, lineNumber, flagName, schemaPolicy.getClassName(arguments[1] ));
		}
	}
}
