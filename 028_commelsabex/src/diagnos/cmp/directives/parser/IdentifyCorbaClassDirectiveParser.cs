using com.melsabex.util.text;

namespace com.melsabex.diagnos.cmp.directives.parser
{
	/// <summary>
	/// Parses "IdentifyCorbaAs:" with one argument, the flag to set on classes this directive
	/// selects.
	/// </summary>
	public sealed class IdentifyCorbaClassDirectiveParser : ASingleDirectiveParser
	{
        public override int getArgumentCount()
        {
            return 1;
        }


        public override string getDirectiveKeyword()
        {
            return "IdentifyCorbaAs:";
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
            // The help text uses the canonical keyword, since this parser has only one.
            return new FormattedLocalizableMessage("Diagnos_Parsing_Expected_Syntax_Help_Message", new FormattedLocalizableMessage("Diagnos_Parsing_Flag_Argument_Syntax_Key", getDirectiveKeyword()));
        }

        /// <summary>
        /// Parse the tokens and generates a FlagClassDirective.
        /// </summary>
        public override IDirective parseDirective(com.melsabex.util.classfile.IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber)
        {
            // The only argument is the flag; no class name is read.
            FlagName flag = FlagName.getFlagName(arguments[0]);
            return new IdentifyCorbaClassDirective(source, lineNumber, flag);
        }
    }
}
