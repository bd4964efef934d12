using com.melsabex.util.classfile;
using com.melsabex.util.text;

namespace com.melsabex.diagnos.cmp.directives.parser
{
    /// <summary>
    /// This class is intended to parse a syntax in the form:
    /// 
    ///      SkipNamespacePrefixForFlag:full.nameapace{*|\+|?}, FlagName
    /// 
    /// These are used as a class-location keyword and tells Introscope to skip an namespace prefix
    /// If it is in the namespace-prefix AND the specified flag is set.
    /// </summary>
    public sealed class SkipNamespacePrefixForFlagDirectiveParser : ASingleDirectiveParser
    {
        public override int getArgumentCount()
        {
            // Namespace prefix first, then the flag, matching the indices read below.
            return 2;
        }

        public override string getDirectiveKeyword()
        {
            // The keyword says Namespace, but the argument is still resolved as a package prefix.
            return "SkipNamespacePrefixForFlag:";
        }

        public override ILocalizableMessage getHelpMessage( string keyword )
        {
            // The help text uses the package-prefix-and-flag syntax key and fills in the keyword
            // passed in.
            return new FormattedLocalizableMessage( "Diagnos_Parsing_Expected_Syntax_Help_Message",
				new FormattedLocalizableMessage( "Diagnos_Parsing_PackagePrefix_Flag_Arguments_Syntax_Key", keyword ) );
        }

        public override IDirective parseDirective( IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber )
        {
            // The argument is resolved as a package prefix, the open-ended form shown above,
            // rather than as an exact namespace.
            IPackagePrefix ns = schemaPolicy.getPackagePrefix(arguments[0]);
            FlagName flagName = FlagName.getFlagName(arguments[1]);
            return new SkipNamespacePrefixForFlagDirective( source, lineNumber, ns, flagName );
        }
    }
}
