using System;

namespace com.melsabex.diagnos.cmp.directives.parser
{
	
	using IClassSchemaPolicy = com.melsabex.util.classfile.IClassSchemaPolicy;
	using FormattedLocalizableMessage = com.melsabex.util.text.FormattedLocalizableMessage;
	using ILocalizableMessage = com.melsabex.util.text.ILocalizableMessage;
	
	
	/// <summary> Parser to handle <code> IdentifyFlagAs:</code> directive
	///           <p>
	///           This directive is of the form<br>
	///           <code> IdentifyFlagAs: FlagName1 FlagName2</code><br>
	///           where parameters are specified as:
	///           <ul>
	///           <li><code>FlagName1</code> - name of aggregate flag to be set for
	///           every time that <code>FlagName2</code> is set and cleared with every
	///           time that <code>FlagName2</code> is cleared.
	///           <li><code>FlagName2</code> - name of "submember" flag to be
	///           observed.
	///           </ul>
	///           
	/// 
	/// </summary>
	/// <seealso cref="IdentifyFlagDirective">
	/// </seealso>
	/// <seealso cref="DirectiveParser">
	/// </seealso>
	public sealed class IdentifyFlagDirectiveParser:ASingleDirectiveParser
	{
		
		
		/// <summary> Returns number of arguments this parser supports.</summary>
		public override int getArgumentCount()
		{
			return 2;
		}
		
		/// <summary> Return the directives keyword</summary>
		public override System.String getDirectiveKeyword()
		{
			return "IdentifyFlagAs:";
		}
		
		/// <summary> Return the normative help message for the parser</summary>
		public override ILocalizableMessage getHelpMessage(System.String keyword)
		{
			// The help key describes two flag arguments.
			return new FormattedLocalizableMessage("Diagnos_Parsing_Expected_Syntax_Help_Message", new FormattedLocalizableMessage("Diagnos_Parsing_Flag_Flag_Arguments_Syntax_Key", getDirectiveKeyword()));
		}
		
		/// <summary> Parse the provided directive into a complete directive object
		///           model.
		///           <p>
		///           The directive is of the form<br>
		///           <code> IdentifyFlagAs: FlagName1 FlagName2</code><br>
		///           where parameters are specified as:
		///           <ul>
		///           <li><code>FlagName1</code> - name of aggregate flag to be set for
		///           every time that <code>FlagName2</code> is set and cleared with every
		///           time that <code>FlagName2</code> is cleared.
		///           <li><code>FlagName2</code> - name of "submember" flag to be
		///           observed.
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
			// The first argument is the aggregate flag and the second is the flag being observed.
			// Reversing them would make the wrong flag drive the other.
			FlagName flagName = FlagName.getFlagName(arguments[0]);
			FlagName flagName2 = FlagName.getFlagName(arguments[1]);
			return new IdentifyFlagDirective(source, lineNumber, flagName, flagName2);
		}
	}
}
