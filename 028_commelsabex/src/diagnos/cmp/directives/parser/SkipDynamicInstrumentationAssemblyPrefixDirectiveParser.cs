using com.melsabex.util.classfile;
using com.melsabex.util.text;

namespace com.melsabex.diagnos.cmp.directives.parser
{
    /// <summary>
    /// This class is intended to parse a syntax in the form:
    /// 
    ///     SkipDynamicInstrumentationAssemblyPrefix:somepartial.assembly.name{* | ?}
    /// 
    /// These are used as a class-location keyword and tells Introscope to skip open-ended assembly specification
    /// during dynamic instrumentation.
    /// </summary>
    public sealed class SkipDynamicInstrumentationAssemblyPrefixDirectiveParser : ASingleDirectiveParser
    {
        public override int getArgumentCount()
        {
            return 1;
        }

        public override string getDirectiveKeyword()
        {
            return "SkipDynamicInstrumentationAssemblyPrefix:";
        }

        public override ILocalizableMessage getHelpMessage( string keyword )
        {
            // The help text shares the assembly-prefix syntax key with SkipAssemblyPrefix:.
            return new FormattedLocalizableMessage( "Diagnos_Parsing_Expected_Syntax_Help_Message",
				new FormattedLocalizableMessage( "Diagnos_Parsing_AssemblyPrefix_Argument_Syntax_Key", this.getDirectiveKeyword() ) );
        }

        public override IDirective parseDirective( IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber )
        {
            // The argument is parsed as a container prefix, like SkipAssemblyPrefix:. It is then
            // built into the dynamic-instrumentation directive instead.
            IContainerPrefix ass = schemaPolicy.getContainerPrefix(arguments[0]);
            return new SkipDynamicInstrumentationAssemblyPrefixDirective( source, lineNumber, ass );
        }
    }
}
