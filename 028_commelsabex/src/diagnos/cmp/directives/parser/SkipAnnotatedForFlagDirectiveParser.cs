using com.melsabex.util.classfile;
using com.melsabex.util.text;

namespace com.melsabex.diagnos.cmp.directives.parser
{
    /// <summary>
    /// This class is intended to parse a syntax in the form:
    /// 
    /// 	SkipAnnotatedForFlag:class.name, FlagName
    /// 
    /// These are used to identify classes and methods to be skipped when instrumenting.  They also key off 
    /// of a given flag name, which must be set before the skipping directive is applied.
    /// </summary>
	public sealed class SkipAnnotatedForFlagDirectiveParser : ASingleDirectiveParser
	{
		/// <summary>
		/// Class first, flag second. This is the reverse of the Notice...IfFlagged directives,
		/// which take the flag first.
		/// </summary>
		public override int getArgumentCount()
		{
			return 2;
		}

		public override string getDirectiveKeyword()
		{
			return "SkipAnnotatedForFlag:";
		}

		public override ILocalizableMessage getHelpMessage( string keyword )
		{
			// The help text shares the class-and-flag syntax key with SkipClassForFlag: and
			// SkipIfInheritedForFlag:.
			return new FormattedLocalizableMessage( "Diagnos_Parsing_Expected_Syntax_Help_Message",
				new FormattedLocalizableMessage( "Diagnos_Parsing_Class_Flag_Arguments_Syntax_Key", this.getDirectiveKeyword() ) );
		}

        public override IDirective parseDirective(IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber)
		{
			// The class goes through the schema policy and the flag through FlagName. Both are
			// then passed to the directive.
			IClassName className = schemaPolicy.getClassName(arguments[0]);
			FlagName flagName = FlagName.getFlagName(arguments[1]);
			return new SkipAnnotatedForFlagDirective( source, lineNumber, className, flagName );
		}
	}
}
