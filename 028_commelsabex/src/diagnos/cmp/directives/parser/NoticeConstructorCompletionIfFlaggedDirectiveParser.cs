using com.melsabex.util.classfile;

namespace com.melsabex.diagnos.cmp.directives.parser
{
    /// <summary>
    /// This class is intended to parse a syntax in the form:
    /// 
    ///     NoticeConstructorCompletionIfFlagged:FlagName, some.method.name:(Ljava/lang/String;)V
    /// 
    /// These are used to identify directives from a config file where the user
    /// want to notice when a certain constructor has been executed.
    /// </summary>
	public sealed class NoticeConstructorCompletionIfFlaggedDirectiveParser : AInternalDirectiveParser
	{
		/// <summary>
		/// Flag name first, then method. This order must match the indices read in parseDirective.
		/// </summary>
		public override int getArgumentCount()
		{
			return 2;
		}

		public override string getDirectiveKeyword()
		{
			return "NoticeConstructorCompletionIfFlagged:";
		}

        public override IDirective parseDirective(IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber)
		{
            FlagName flagName = FlagName.getFlagName(arguments[0]);
            // The method argument carries a descriptor, as in the example above. It therefore goes
            // through the with-descriptor lookup rather than a plain method-name lookup.
            FullyQualifiedMethodName methodName = schemaPolicy.getFullyQualifiedMethodNameWithDescriptor(arguments[1]);
            return new NoticeConstructorCompletionIfFlaggedDirective(source, lineNumber, flagName, methodName);
		}
	}
}
