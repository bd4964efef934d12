using System;

namespace com.melsabex.diagnos.cmp.directives.parser
{
	
	using IClassSchemaPolicy = com.melsabex.util.classfile.IClassSchemaPolicy;
	using FormattedLocalizableMessage = com.melsabex.util.text.FormattedLocalizableMessage;
	using ILocalizableMessage = com.melsabex.util.text.ILocalizableMessage;
	
	
	/// <summary> Parser to handle <code> IdentifyAllClassesAs:</code> directive
	///           <p>
	///           This directive is of the form<br>
	///           <code> IdentifyAllClassesAs: FlagName</code><br>
	///           where parameters are specified as:
	///           <ul>
	///           <li><code>FlagName</code> - name of flag to be set.
	///           </ul>
	///           
	/// 
	/// </summary>
	/// <seealso cref="IdentifyAllClassesDirective">
	/// </seealso>
	/// <seealso cref="DirectiveParser">
	/// </seealso>
	public sealed class IdentifyAllClassesDirectiveParser:ASingleDirectiveParser
	{
		
		
		/// <summary> Returns number of arguments this parser supports.</summary>
		public override int getArgumentCount()
		{
			return 1;
		}
		
		/// <summary> Return the directives keyword</summary>
		public override System.String getDirectiveKeyword()
		{
			return "IdentifyAllClassesAs:";
		}
		
		/// <summary> Return the normative help message for the parser</summary>
		public override ILocalizableMessage getHelpMessage(System.String keyword)
		{
			// The help uses the fixed keyword because this parser registers only one keyword.
			return new FormattedLocalizableMessage("Diagnos_Parsing_Expected_Syntax_Help_Message", new FormattedLocalizableMessage("Diagnos_Parsing_Flag_Argument_Syntax_Key", getDirectiveKeyword()));
		}
		
		/// <summary> Parse the provided directive into a complete directive object
		///           model.
		///           <p>
		///           The directive is of the form<br>
		///           <code> IdentifyAllClassesAs: FlagName</code><br>
		///           where parameters are specified as:
		///           <ul>
		///           <li><code>FlagName</code> - name of flag to be set.
		///           </ul>
		/// 
		/// </summary>
		/// <param name="schemaPolicy">state surrounding invocation.
		/// </param>
		/// <param name="keyword">directive registered key
		/// </param>
		/// <param name="arguments">parsed arguments from keyword
		/// 
		/// </param>
		/// <returns> directive model.
		/// </returns>
		public override IDirective parseDirective(IClassSchemaPolicy schemaPolicy, System.String keyword, System.String[] arguments, System.String source, int lineNumber)
		{
			// Only arguments[0] is read, so any extra tokens are ignored by this method.
			FlagName flagName = FlagName.getFlagName(arguments[0]);
			return new IdentifyAllClassesDirective(source, lineNumber, flagName);
		}
	}
}
