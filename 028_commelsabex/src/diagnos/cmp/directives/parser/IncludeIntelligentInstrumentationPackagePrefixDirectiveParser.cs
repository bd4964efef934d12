/*
 * Builds an IncludeIntelligentInstrumentationPackagePrefixDirective from one package prefix. It
 * accepts either a namespace spelling or a package spelling of the keyword, both registered by
 * DirectiveParser against this instance.
 */
using com.melsabex.util.classfile;
using com.melsabex.util.text;

namespace com.melsabex.diagnos.cmp.directives.parser
{
	public sealed class IncludeIntelligentInstrumentationPackagePrefixDirectiveParser : AAliasedDirectiveParser
	{
        /// <summary>
        /// A single argument, read as arguments[0].
        /// </summary>
        public override int getArgumentCount()
        {
            return 1;
        }

        /// <summary>
        /// The two spellings are interchangeable, and each is stored lowercased in
        /// DirectiveParser's table.
        /// </summary>
        public override string[] getDirectiveKeywords()
        {
            return new string[] { "IncludeIntelligentInstrumentationNamespacePrefix:", "IncludeIntelligentInstrumentationPackagePrefix:" };
        }

        public override ILocalizableMessage getHelpMessage(string keyword)
        {
            // Uses the keyword as typed, so the help names whichever of the two spellings the user
            // wrote.
            return new FormattedLocalizableMessage("Diagnos_Parsing_Expected_Syntax_Help_Message", new FormattedLocalizableMessage("Diagnos_Parsing_PackagePrefix_Argument_Syntax_Key", keyword));
        }

        /// <summary>
        /// Parse the tokens and generates a IncludeIntelligentInstrumentationPackagePrefixDirective.
        /// </summary>
        public override IDirective parseDirective(IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber)
        {

            // The prefix is resolved by the schema policy into an IPackagePrefix rather than kept
            // as the raw token.
            IPackagePrefix prefix = schemaPolicy.getPackagePrefix(arguments[0]);

            return new IncludeIntelligentInstrumentationPackagePrefixDirective(source, lineNumber, prefix);
        }
    }
}
