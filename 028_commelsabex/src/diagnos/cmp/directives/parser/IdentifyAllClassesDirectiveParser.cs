/*
 * Builds an IdentifyAllClassesDirective from the keyword IdentifyAllClassesAs: and a single flag
 * name. No class name is read, so the schema policy is not consulted.
 */
using com.melsabex.util.text;

namespace com.melsabex.diagnos.cmp.directives.parser
{
    public sealed class IdentifyAllClassesDirectiveParser : ASingleDirectiveParser
    {
        public IdentifyAllClassesDirectiveParser() { }

        /// <summary>
        /// One argument, read as arguments[0].
        /// </summary>
        public override int getArgumentCount()
        {
            return 1;
        }


        public override string getDirectiveKeyword()
        {
            return "IdentifyAllClassesAs:";
        }

        public override ILocalizableMessage getHelpMessage(string keyword)
        {
            // Uses the flag-argument syntax key together with the canonical keyword rather than
            // the spelling the user typed.
            return new FormattedLocalizableMessage("Diagnos_Parsing_Expected_Syntax_Help_Message", new FormattedLocalizableMessage("Diagnos_Parsing_Flag_Argument_Syntax_Key", getDirectiveKeyword()));
        }


        /// <summary>
        /// Parse the tokens and generates a FlagClassDirective.
        /// </summary>
        public override IDirective parseDirective(com.melsabex.util.classfile.IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber)
        {
            // The flag comes from FlagName.getFlagName applied to the raw token, without going
            // through the schema policy.
            FlagName flag = FlagName.getFlagName(arguments[0]);
            return new IdentifyAllClassesDirective(source, lineNumber, flag);
        }
    }
}
