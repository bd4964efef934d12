using com.melsabex.util.classfile;

namespace com.melsabex.diagnos.cmp.directives.parser
{
    /// <summary>
    /// This class is intended to parse a syntax in the form:
    /// 
    /// 	NoticeObjectCreationIfFlagged:FlagName, some.class.name
    /// 
    /// These are used to identify directives from a config file where the user
    /// want to notice when an object of a certain class has been created.
    /// </summary>
	public sealed class NoticeObjectCreationIfFlaggedDirectiveParser : AInternalDirectiveParser
	{
		/// <summary>
		/// Flag first, then class, matching the indices read below.
		/// </summary>
		public override int getArgumentCount()
		{
			return 2;
		}

		public override string getDirectiveKeyword()
		{
			return "NoticeObjectCreationIfFlagged:";
		}

        public override IDirective parseDirective(IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber)
		{
            FlagName flagName = FlagName.getFlagName(arguments[0]);
            // Unscoped form, so only the flag and the class are passed.
            // NoticeScopedObjectCreationIfFlagged: builds the same directive type with an extra
            // flag.
            return new NoticeObjectCreationIfFlaggedDirective(source, lineNumber, flagName, schemaPolicy.getClassName(arguments[1] ));
		}
	}
}
