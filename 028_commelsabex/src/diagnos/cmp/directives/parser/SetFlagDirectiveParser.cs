using com.melsabex.util.classfile;
using com.melsabex.util.text;

namespace com.melsabex.diagnos.cmp.directives.parser
{
    /// <summary>
    /// This class is intended to parse a syntax in the form:
    /// 
    /// 	SetFlag:FlagName
    /// 
    /// These are used to juggle various boolean flags used internally to determine 
    /// whether or not a given class, assembly or assembly-prefix should be instrumented, 
    /// depending on whether or not the given flag is set or unset.
    /// </summary>
    public sealed class SetFlagDirectiveParser : ASingleDirectiveParser
    {
        public override int getArgumentCount()
        {
            return 1;
        }

        public override string getDirectiveKeyword()
        {
            return "SetFlag:";
        }

        public override ILocalizableMessage getHelpMessage( string keyword )
        {
            // The help text shares the flag-argument syntax key with MarkNotToggled:, so both show
            // the same syntax under their own keyword.
            return new FormattedLocalizableMessage( "Diagnos_Parsing_Expected_Syntax_Help_Message",
				new FormattedLocalizableMessage( "Diagnos_Parsing_Flag_Argument_Syntax_Key", this.getDirectiveKeyword() ) );
        }

        public override IDirective parseDirective( IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber )
        {
            // The single argument is converted with FlagName.getFlagName before the directive is
            // built.
            FlagName flagName = FlagName.getFlagName(arguments[0]);
            return new SetFlagDirective( source, lineNumber, flagName );
        }
    }
}
