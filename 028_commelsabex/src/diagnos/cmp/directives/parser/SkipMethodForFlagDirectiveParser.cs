using com.melsabex.util.classfile;
using com.melsabex.util.text;

namespace com.melsabex.diagnos.cmp.directives.parser
{
    /// <summary>
    /// This class is intended to parse a syntax in the form:
    /// 
    /// 	SkipMethodForFlag:FlagName, some.method
    /// 
    /// These are used as a class-location keyword and tells Introscope to skip methods with the 
    /// specified name, if a given flag is set.
    /// </summary>
    public sealed class SkipMethodForFlagDirectiveParser : ASingleDirectiveParser
    {
        public override int getArgumentCount()
        {
            // Flag first, method second. This is the reverse of SkipMethodForClass:, where the
            // class comes first.
            return 2;
        }

        public override string getDirectiveKeyword()
        {
            return "SkipMethodForFlag:";
        }

        public override ILocalizableMessage getHelpMessage( string keyword )
        {
            return new FormattedLocalizableMessage( "Diagnos_Parsing_Expected_Syntax_Help_Message",
				new FormattedLocalizableMessage( "Diagnos_Parsing_Class_Argument_Syntax_Key", this.getDirectiveKeyword() ) );
        }

        public override IDirective parseDirective( IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber )
        {
            // The flag is converted with FlagName.getFlagName.
            FlagName flagName = FlagName.getFlagName(arguments[0]);
            // The method is looked up as a plain method name, without a descriptor.
            IMethodName methodName = schemaPolicy.getMethodName(arguments[1]);
            return new SkipMethodForFlagDirective( source, lineNumber, flagName, methodName );
        }
    }
}
