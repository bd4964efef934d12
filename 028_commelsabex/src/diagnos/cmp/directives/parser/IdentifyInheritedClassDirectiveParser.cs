using com.melsabex.util.classfile;
using com.melsabex.util.text;

namespace com.melsabex.diagnos.cmp.directives.parser
{
	/// <summary>
	/// Parses "IdentifyInheritedAs:", whose two arguments are a class name and then a flag.
	/// </summary>
	public sealed class IdentifyInheritedClassDirectiveParser : ASingleDirectiveParser
	{
        public override int getArgumentCount()
        {
            return 2;
        }


        public override string getDirectiveKeyword()
        {
            return "IdentifyInheritedAs:";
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
            // The help text names the single canonical keyword with the class-then-flag syntax.
            return new FormattedLocalizableMessage("Diagnos_Parsing_Expected_Syntax_Help_Message", new FormattedLocalizableMessage("Diagnos_Parsing_Class_Flag_Arguments_Syntax_Key", getDirectiveKeyword()));
        }

        /// <summary>
        /// Parse the tokens and generates a IdentifyInheritedClassDirective.
        /// </summary>
        public override IDirective parseDirective(IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber)
        {
            // The class comes first and is resolved by the schema policy; the flag comes second.
            IClassName className = schemaPolicy.getClassName(arguments[0]);
            FlagName flag = FlagName.getFlagName(arguments[1]);

            return new IdentifyInheritedClassDirective(source, lineNumber, className, flag);
        }
    }
}
