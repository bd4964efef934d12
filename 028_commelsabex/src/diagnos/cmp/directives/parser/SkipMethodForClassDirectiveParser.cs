using com.melsabex.util.classfile;
using com.melsabex.util.text;

namespace com.melsabex.diagnos.cmp.directives.parser
{
    /// <summary>
    /// This class is intended to parse a syntax in the form:
    /// 
    ///     SkipMethodForClass:somepartial.clases, some.method
    /// 
    /// These are used as a class-location keyword and tells Introscope to skip methods with the 
    /// specified name in the given class.
    /// </summary>
    public sealed class SkipMethodForClassDirectiveParser : ASingleDirectiveParser
    {
        public override int getArgumentCount()
        {
            // Class first, method second, matching the indices read below.
            return 2;
        }

        public override string getDirectiveKeyword()
        {
            return "SkipMethodForClass:";
        }

        public override ILocalizableMessage getHelpMessage( string keyword )
        {
            return new FormattedLocalizableMessage( "Diagnos_Parsing_Expected_Syntax_Help_Message",
				new FormattedLocalizableMessage( "Diagnos_Parsing_Class_Argument_Syntax_Key", this.getDirectiveKeyword() ) );
        }

        public override IDirective parseDirective( IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber )
        {
            // The class is resolved through the schema policy, like the other class-based skip
            // directives.
            IClassName className = schemaPolicy.getClassName(arguments[0]);
            // The method is looked up as a plain method name, not in the with-descriptor form that
            // NoticeConstructorCompletionIfFlagged: uses.
            IMethodName methodName = schemaPolicy.getMethodName(arguments[1]);
            return new SkipMethodForClassDirective( source, lineNumber, className, methodName );
        }
    }
}
