using com.melsabex.util.classfile;
using com.melsabex.util.text;

namespace com.melsabex.diagnos.cmp.directives.parser
{
    /// <summary>
    /// This class is intended to parse a syntax in the form:
    /// 
    /// 	SkipAssembly:com.net assembly name
    /// 
    /// These are used as a class-location keyword and tells Introscope to skip an entire .NET assembly.
    /// </summary>
    public sealed class SkipAssemblyDirectiveParser : ASingleDirectiveParser
    {
        public override int getArgumentCount()
        {
            return 1;
        }

        public override string getDirectiveKeyword()
        {
            return "SkipAssembly:";
        }

        public override ILocalizableMessage getHelpMessage( string keyword )
        {
            // The help text shares the assembly-argument syntax key with
            // SkipDynamicInstrumentationAssembly:.
            return new FormattedLocalizableMessage( "Diagnos_Parsing_Expected_Syntax_Help_Message",
				new FormattedLocalizableMessage( "Diagnos_Parsing_Assembly_Argument_Syntax_Key", this.getDirectiveKeyword() ) );
        }

        public override IDirective parseDirective( IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber )
        {
            // The argument names a whole assembly, so it is resolved as a container name rather
            // than a container prefix. SkipAssemblyPrefix: uses the prefix form.
            IContainerName ass = schemaPolicy.getContainerName(arguments[0]);
            return new SkipAssemblyDirective( source, lineNumber, ass );
        }
    }
}
