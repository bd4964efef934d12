using System;

namespace com.melsabex.diagnos.cmp.directives.parser
{
	
	using IClassSchemaPolicy = com.melsabex.util.classfile.IClassSchemaPolicy;
	using FormattedLocalizableMessage = com.melsabex.util.text.FormattedLocalizableMessage;
	using ILocalizableMessage = com.melsabex.util.text.ILocalizableMessage;
	
	
	/// <summary> Parser to handle <code> IdentifyTwoFlagIntersectionAsAggregateFlag:</code>
	///           directive
	///           <p>
	///           This directive is of the form<br>
	///           <code> IdentifyTwoFlagIntersectionAsAggregateFlag: FlagName1 FlagName2 FlagName3 </code>
	///           <br>
	///           where parameters are specified as:
	///           <ul>
	///           <li><code>FlagName1</code> - name of aggregate flag to be set if
	///           both <code>FlagName2</code> and <code>FlagName3</code> are
	///           set.
	///           <li><code>FlagName2</code> - name of "submember" flag to be
	///           observed.
	///           <li><code>FlagName3</code> - name of "submember" flag to be
	///           observed.
	///           </ul>
	///           
	/// 
	/// </summary>
	/// <seealso cref="IdentifyTwoFlagIntersectionAsAggregateFlagDirective">
	/// </seealso>
	/// <seealso cref="DirectiveParser">
	/// </seealso>
	public sealed class IdentifyTwoFlagIntersectionAsAggregateFlagDirectiveParser:ASingleDirectiveParser
	{
		
		
		/// <summary> Returns number of arguments this parser supports.</summary>
		public override int getArgumentCount()
		{
			return 3;
		}
		
		/// <summary> Return the directives keyword</summary>
		public override System.String getDirectiveKeyword()
		{
			return "IdentifyTwoFlagIntersectionAsAggregateFlag:";
		}
		
		/// <summary> Return the normative help message for the parser</summary>
		public override ILocalizableMessage getHelpMessage(System.String keyword)
		{
			// The help key describes the aggregate flag followed by two observed flags.
			return new FormattedLocalizableMessage("Diagnos_Parsing_Expected_Syntax_Help_Message", new FormattedLocalizableMessage("Diagnos_Parsing_2Flags_Flag_Arguments_Syntax_Key", getDirectiveKeyword()));
		}
		
		/// <summary> Parse the provided directive into a complete directive object
		///           model.
		///           <p>
		///           The directive is of the form<br>
		///           <code> IdentifyTwoFlagIntersectionAsAggregateFlag: FlagName1 FlagName2 FlagName3 </code>
		///           <br>
		///           where parameters are specified as:
		///           <ul>
		///           <li><code>FlagName1</code> - name of aggregate flag to be set if
		///           both <code>FlagName2</code> and <code>FlagName3</code> are
		///           set.
		///           <li><code>FlagName2</code> - name of "submember" flag to be
		///           observed.
		///           <li><code>FlagName3</code> - name of "submember" flag to be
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
			// Argument 0 is the aggregate flag that is set only when the flags in arguments 1 and
			// 2 are both set. The order of the two observed flags does not change the result.
			FlagName flagName = FlagName.getFlagName(arguments[0]);
			FlagName flagName2 = FlagName.getFlagName(arguments[1]);
			FlagName flagName3 = FlagName.getFlagName(arguments[2]);
			return new IdentifyTwoFlagIntersectionAsAggregateFlagDirective(source, lineNumber, flagName, flagName2, flagName3);
		}
	}
}
