using com.melsabex.util.classfile;
using com.melsabex.util.text;

namespace com.melsabex.diagnos.cmp.directives.parser
{
    /// <summary>
    /// This class is intended to parse a syntax in the form:
    /// 
    /// 	SkipAssemblyForFlag:FullAssemblyName, FlagName
    /// 
    /// These are used as a class-location keyword and tells Introscope to skip an assembly
    /// if the specified flag is set.
    /// </summary>
    public sealed class SkipAssemblyForFlagDirectiveParser : ASingleDirectiveParser
    {
        public override int getArgumentCount()
        {
            // Assembly name first, then the flag, matching the indices read below.
            return 2;
        }

        public override string getDirectiveKeyword()
        {
            return "SkipAssemblyForFlag:";
        }

        public override ILocalizableMessage getHelpMessage( string keyword )
        {
            // The help text is filled with the keyword passed in rather than with
            // getDirectiveKeyword(), unlike SkipAssembly:.
            return new FormattedLocalizableMessage( "Diagnos_Parsing_Expected_Syntax_Help_Message",
				new FormattedLocalizableMessage( "Diagnos_Parsing_Assembly_Flag_Arguments_Syntax_Key", keyword ) );
        }

        public override IDirective parseDirective( IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber )
        {
            // The assembly is an exact container name, not a prefix. The prefix form belongs to
            // SkipAssemblyPrefixForFlag:.
            IContainerName ass = schemaPolicy.getContainerName(arguments[0]);
            FlagName flagName = FlagName.getFlagName(arguments[1]);
            return new SkipAssemblyForFlagDirective( source, lineNumber, ass, flagName );
        }
    }
}
