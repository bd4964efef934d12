using com.melsabex.dotnetglue.java.lang;
using com.melsabex.util.classfile;
using com.melsabex.util.text;

namespace com.melsabex.diagnos.cmp.directives.parser
{
    /// <summary>
    /// This class is intended to parse a syntax in the form:
    /// 
    /// 	InstrumentBootstrapClass:namespace.class, boolean
    /// 
    /// These are used as a class-location keyword and tells Introscope to instrument the runtime classes. 
    /// </summary>
    public sealed class InstrumentBootstrapClassDirectiveParser : ASingleDirectiveParser
    {
        /// <summary>
        /// Two arguments, the class name and then the boolean. parseDirective reads indices 0 and
        /// 1, so this count must stay at 2.
        /// </summary>
        public override int getArgumentCount()
        {
            return 2;
        }

        public override string getDirectiveKeyword()
        {
            return "InstrumentBootstrapClass:";
        }

        public override ILocalizableMessage getHelpMessage( string keyword )
        {
            // The help text uses the shared class-argument syntax key and fills in this parser's
            // own keyword.
            return new FormattedLocalizableMessage( "Diagnos_Parsing_Expected_Syntax_Help_Message",
				new FormattedLocalizableMessage( "Diagnos_Parsing_Class_Argument_Syntax_Key", this.getDirectiveKeyword() ) );
        }

        public override IDirective parseDirective( IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber )
        {
            // The class name is resolved through the schema policy. The second argument goes
            // through BooleanGlue and is passed on as a plain bool.
            return new InstrumentBootstrapClassDirective( source, lineNumber,
                schemaPolicy.getClassName(arguments[0] ), BooleanGlue.valueOf(arguments[1]).booleanValue());
        }
    }
}
