/*
 * Turns a one-argument TurnOff: line into a directive carrying the flag name from
 * FlagName.getFlagName, together with the source and line number. The schema policy plays no part.
 */
namespace com.melsabex.diagnos.cmp.directives.parser
{
	using com.melsabex.util.classfile;
	using ILocalizableMessage = com.melsabex.util.text.ILocalizableMessage;
	using FormattedLocalizableMessage = com.melsabex.util.text.FormattedLocalizableMessage;

	/// <summary>
	/// TurnOffFlagDirectiveParser accepts the syntax
	/// 
	///   TurnOff: flag-name
	///   
	/// and produces a TurnOffFlagDirective</summary>

	public sealed class TurnOffFlagDirectiveParser : ASingleDirectiveParser
	{
		public override int getArgumentCount()
		{
			return 1;
		}

		public override string getDirectiveKeyword()
		{
			return "TurnOff:";
		}

		public override ILocalizableMessage getHelpMessage(string keyword)
		{
			return new FormattedLocalizableMessage("Diagnos_Parsing_Expected_Syntax_Help_Message", new FormattedLocalizableMessage("Diagnos_Parsing_Flag_Argument_Syntax_Key", getDirectiveKeyword()));
		}

		public override IDirective parseDirective(IClassSchemaPolicy schemaPolicy, string keyword, string[] arguments, string source, int lineNumber)
		{
			// Only index 0 is read here, so an empty array throws IndexOutOfRangeException and any
			// further entries are not looked at by this method.
			FlagName name = FlagName.getFlagName(arguments[0]);
			return new TurnOffFlagDirective(source, lineNumber, name);
		}

	}

}
