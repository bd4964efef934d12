using com.melsabex.util.classfile;
using com.melsabex.util.text;

namespace com.melsabex.diagnos.cmp.directives.parser
{
	/// <summary>
	/// Parses "IdentifyClassAs:", whose two arguments are an exact class name and then a flag.
	/// </summary>
	public sealed class IdentifyExactClassDirectiveParser : ASingleDirectiveParser
	{
        public override int getArgumentCount()
        {
            return 2;
        }

        public override string getDirectiveKeyword()
        {
            return "IdentifyClassAs:";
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
            // The help text uses the single canonical keyword with the class-then-flag syntax
            // description.
            return new FormattedLocalizableMessage("Diagnos_Parsing_Expected_Syntax_Help_Message", new FormattedLocalizableMessage("Diagnos_Parsing_Class_Flag_Arguments_Syntax_Key", getDirectiveKeyword()));
        }

        /// <summary>
        /// Parse the tokens and generates a FlagExactClassDirective.
        /// </summary>
        public override IDirective parseDirective(IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber)
        {
            // The argument order matters: the class comes first and the flag second, matching the
            // help text.
            IClassName className = schemaPolicy.getClassName(arguments[0]);
            FlagName flag = FlagName.getFlagName(arguments[1]);

            return new IdentifyExactClassDirective(source, lineNumber, className, flag);
        }
    }
}
