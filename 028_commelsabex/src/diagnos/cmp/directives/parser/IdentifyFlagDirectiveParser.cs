using com.melsabex.util.text;

namespace com.melsabex.diagnos.cmp.directives.parser
{

    /// <summary>
    /// Parses "IdentifyFlagAs:", whose two arguments are both flag names, the existing flag first
    /// and the flag to set second.
    /// </summary>
    public sealed class IdentifyFlagDirectiveParser : ASingleDirectiveParser
    {

        public override int getArgumentCount()
        {
            return 2;
        }

        public override string getDirectiveKeyword()
        {
            return "IdentifyFlagAs:";
        }

        /// <overloads>
        /// <summary>Get the help message when encountering a syntax error when parsing with respect to this keyword.</summary>
        /// <returns>Help message.</returns>
        /// </overloads>
        /// <summary>Get the help message when encountering a syntax error when parsing with respect to this keyword.</summary>
        /// <param name="keyword">The keyword the user passed in.</param>
        /// <returns>Help message.</returns>
        public override ILocalizableMessage getHelpMessage(string keyword)
        {
            // The help key describes the flag-flag argument syntax, unlike the class-flag
            // directives.
            return new FormattedLocalizableMessage("Diagnos_Parsing_Expected_Syntax_Help_Message", new FormattedLocalizableMessage("Diagnos_Parsing_Flag_Flag_Arguments_Syntax_Key", getDirectiveKeyword()));
        }

        /// <summary>
        /// Parse the tokens and generates a FlagFlagDirective.
        /// </summary>
        public override IDirective parseDirective(com.melsabex.util.classfile.IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber)
        {
            // The first argument is the flag already set; the second is the flag that will be
            // applied in its presence.
            FlagName flag = FlagName.getFlagName(arguments[0]);
            FlagName flagToBeFlagged = FlagName.getFlagName(arguments[1]);
            return new IdentifyFlagDirective(source, lineNumber, flag, flagToBeFlagged);
        }
    }
}
