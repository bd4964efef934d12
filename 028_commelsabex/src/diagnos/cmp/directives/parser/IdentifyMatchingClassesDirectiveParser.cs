using com.melsabex.util.text;

namespace com.melsabex.diagnos.cmp.directives.parser
{
	/// <summary>
	/// Parses "IdentifyMatchingClassesAs:", whose two arguments are a class name pattern and then a
	/// flag.
	/// </summary>
	public sealed class IdentifyMatchingClassesDirectiveParser : ASingleDirectiveParser
	{
        public override int getArgumentCount()
        {
            return 2;
        }


        public override string getDirectiveKeyword()
        {
            return "IdentifyMatchingClassesAs:";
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
            // The help key describes the pattern-then-flag argument syntax.
            return new FormattedLocalizableMessage("Diagnos_Parsing_Expected_Syntax_Help_Message", new FormattedLocalizableMessage("Diagnos_Parsing_Glob_Flag_Arguments_Syntax_Key", getDirectiveKeyword()));
        }

        /// <summary>
        /// Parse the tokens and generates a FlagGlobDirective.
        /// </summary>
        public override IDirective parseDirective(com.melsabex.util.classfile.IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber)
        {
            // The pattern is kept as raw text and is not resolved by the schema policy, unlike the
            // exact class names used elsewhere.
            string globClassName = arguments[0];
            FlagName flag = FlagName.getFlagName(arguments[1]);
            return new IdentifyMatchingClassDirective(source, lineNumber, globClassName, flag);
        }
    }
}
