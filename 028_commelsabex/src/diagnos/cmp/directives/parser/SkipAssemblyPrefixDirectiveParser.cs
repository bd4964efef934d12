using com.melsabex.util.classfile;
using com.melsabex.util.text;

namespace com.melsabex.diagnos.cmp.directives.parser
{
    /// <summary>
    /// This class is intended to parse a syntax in the form:
    /// 
    /// 	SkipAssemblyPrefix:somepartial.assembly.name{* | \+ |?}
    /// 
    /// These are used as a class-location keyword and tells Introscope to skip open-ended assembly specification.
    /// </summary>
    public sealed class SkipAssemblyPrefixDirectiveParser : ASingleDirectiveParser
    {
        public override int getArgumentCount()
        {
            return 1;
        }

        public override string getDirectiveKeyword()
        {
            return "SkipAssemblyPrefix:";
        }

        public override ILocalizableMessage getHelpMessage( string keyword )
        {
            // The help text shares the assembly-prefix syntax key with
            // SkipDynamicInstrumentationAssemblyPrefix:.
            return new FormattedLocalizableMessage( "Diagnos_Parsing_Expected_Syntax_Help_Message",
				new FormattedLocalizableMessage( "Diagnos_Parsing_AssemblyPrefix_Argument_Syntax_Key", this.getDirectiveKeyword() ) );
        }

        public override IDirective parseDirective( IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber )
        {
            // The argument is parsed as a container prefix, the open-ended form shown above,
            // rather than as a full assembly name.
            IContainerPrefix ass = schemaPolicy.getContainerPrefix(arguments[0]);
            return new SkipAssemblyPrefixDirective( source, lineNumber, ass );
        }
    }
}
