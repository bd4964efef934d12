using com.melsabex.util.classfile;
using com.melsabex.util.text;

namespace com.melsabex.diagnos.cmp.directives.parser
{
    /// <summary>
    /// This class is intended to parse a syntax in the form:
    /// 
    ///     SkipDynamicInstrumentationPackage:com.net
    ///     SkipDynamicInstrumentationNamespace:com.net
    /// 
    /// These are used as a class-location keyword and tells Introscope to skip an entire namespace
    /// during dynamic instrumentation.
    /// </summary>
    public sealed class SkipDynamicInstrumentationPackageDirectiveParser : AAliasedDirectiveParser
    {
        public override int getArgumentCount()
        {
            return 1;
        }

        public override string[] getDirectiveKeywords()
        {
            // Both spellings lead to this parser and the same directive. Each keyword ends with a
            // colon, like the single-keyword parsers.
            return new string[] { "SkipDynamicInstrumentationPackage:", "SkipDynamicInstrumentationNamespace:" };
        }

        public override ILocalizableMessage getHelpMessage( string keyword )
        {
            // Fills in the keyword passed in rather than a fixed one, since two keywords lead
            // here.
            return new FormattedLocalizableMessage( "Diagnos_Parsing_Expected_Syntax_Help_Message",
				new FormattedLocalizableMessage( "Diagnos_Parsing_Package_Argument_Syntax_Key", keyword ) );
        }

        public override IDirective parseDirective( IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber )
        {
            // The argument is resolved as an exact package name, not a prefix. The prefix form has
            // its own parser.
            IPackageName packageName = schemaPolicy.getPackageName(arguments[0]);
            return new SkipDynamicInstrumentationPackageDirective( source, lineNumber, packageName );
        }
    }
}
