using com.melsabex.util.classfile;
using com.melsabex.util.text;

namespace com.melsabex.diagnos.cmp.directives.parser
{
    /// <summary>
    /// This class is intended to parse a syntax in the form:
    /// 
    ///     SkipDynamicInstrumentationPackagePrefix:somepartial.clases.*
    ///     SkipDynamicInstrumentationNamespacePrefix:somepartial.clases.?
    /// 
    /// These are used as a class-location keyword and tells Introscope to skip open-ended namespace specification
    /// during dynamic instrumentation.
    /// </summary>
    public sealed class SkipDynamicInstrumentationPackagePrefixDirectiveParser : AAliasedDirectiveParser
    {
        public override int getArgumentCount()
        {
            return 1;
        }

        public override string[] getDirectiveKeywords()
        {
            // Both the Package and Namespace spellings lead to this parser and the same directive.
            return new string[] { "SkipDynamicInstrumentationPackagePrefix:", "SkipDynamicInstrumentationNamespacePrefix:" };
        }

        public override ILocalizableMessage getHelpMessage( string keyword )
        {
            // Fills in the keyword passed in, so the help text can carry either of the two
            // spellings.
            return new FormattedLocalizableMessage( "Diagnos_Parsing_Expected_Syntax_Help_Message",
				new FormattedLocalizableMessage( "Diagnos_Parsing_PackagePrefix_Argument_Syntax_Key", keyword ) );
        }

        public override IDirective parseDirective( IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber )
        {
            // The argument is resolved as a package prefix, the open-ended form shown above,
            // rather than as an exact package name.
            IPackagePrefix packagePrefix = schemaPolicy.getPackagePrefix(arguments[0]);
            return new SkipDynamicInstrumentationPackagePrefixDirective( source, lineNumber, packagePrefix );
        }
    }
}
