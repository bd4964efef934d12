using com.melsabex.util.classfile;
using com.melsabex.util.text;

namespace com.melsabex.diagnos.cmp.directives.parser
{
	/// <summary>
	/// Parses "IdentifyDeepInheritedAs:", whose two arguments are a class name and then the flag to
	/// set.
	/// </summary>
	public class IdentifyDeepInheritedClassDirectiveParser : ASingleDirectiveParser
    {
        public override int getArgumentCount()
        {
            return 2;
        }


        public override string getDirectiveKeyword()
        {
            return "IdentifyDeepInheritedAs:";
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
            // This parser has one keyword, so the help text names it directly instead of echoing
            // what the user typed.
            return new FormattedLocalizableMessage("Diagnos_Parsing_Expected_Syntax_Help_Message", new FormattedLocalizableMessage("Diagnos_Parsing_Class_Flag_Arguments_Syntax_Key", getDirectiveKeyword()));
        }

        /// <summary>
        /// Parse the tokens and generates a IdentifyDeepInheritedClassDirective.
        /// </summary>
        public override IDirective parseDirective(IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber)
        {
            // The class name is resolved by the schema policy; a failure there surfaces as a
            // wrapped syntax error.
            IClassName className = schemaPolicy.getClassName(arguments[0]);
            FlagName flag = FlagName.getFlagName(arguments[1]);

            return new IdentifyDeepInheritedClassDirective(source, lineNumber, className, flag);
        }
    }
}
