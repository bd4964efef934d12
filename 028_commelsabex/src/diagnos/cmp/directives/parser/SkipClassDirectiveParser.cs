using com.melsabex.util.classfile;
using com.melsabex.util.text;

namespace com.melsabex.diagnos.cmp.directives.parser
{
    /// <summary>
    /// This class is intended to parse a syntax in the form:
    /// 
    /// 	SkipClass:com.net.class.Name
    /// 
    /// These are used to identify classes to be skipped when instrumenting.  They will be "black-listed"
    /// during instrumentation.
    /// </summary>
    public sealed class SkipClassDirectiveParser : ASingleDirectiveParser
    {
        public override int getArgumentCount()
        {
            return 1;
        }

        public override string getDirectiveKeyword()
        {
            return "SkipClass:";
        }

        public override ILocalizableMessage getHelpMessage( string keyword )
        {
            // The help text shares the class-argument syntax key with InstrumentBootstrapClass:
            // and SkipDynamicInstrumentationClass:.
            return new FormattedLocalizableMessage( "Diagnos_Parsing_Expected_Syntax_Help_Message",
				new FormattedLocalizableMessage( "Diagnos_Parsing_Class_Argument_Syntax_Key", this.getDirectiveKeyword() ) );
        }

        public override IDirective parseDirective( IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber )
        {
            // One class name per directive, resolved by the schema policy. The flag-dependent
            // variant is SkipClassForFlag:.
            IClassName className = schemaPolicy.getClassName(arguments[0]);
            return new SkipClassDirective( source, lineNumber, className );
        }
    }
}
