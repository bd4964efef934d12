using System;

namespace com.melsabex.diagnos.cmp.directives.parser
{
	
	using IClassSchemaPolicy = com.melsabex.util.classfile.IClassSchemaPolicy;
	using FormattedLocalizableMessage = com.melsabex.util.text.FormattedLocalizableMessage;
	using ILocalizableMessage = com.melsabex.util.text.ILocalizableMessage;
	
	
	/// <summary> Parser to handle <code> IdentifyTwoFlagUnionAsAggregateFlag:</code>
	///           directive.
	///           <p>
	///           This directive is of the form<br>
	///           <code> IdentifyTwoFlagUnionAsAggregateFlag: FlagName1 FlagName2 FlagName3 </code>
	///           <br>
	///           where parameters are specified as:
	///           <ul>
	///           <li><code>FlagName1</code> - name of aggregate flag to be set if
	///           either <code>FlagName2</code> or <code>FlagName3</code> are
	///           set.
	///           <li><code>FlagName2</code> - name of "submember" flag to be
	///           observed.
	///           <li><code>FlagName3</code> - name of "submember" flag to be
	///           observed.
	///           </ul>
	///           
	/// 
	/// </summary>
	/// <seealso cref="IdentifyTwoFlagUnionAsAggregateFlagDirective">
	/// </seealso>
	/// <seealso cref="DirectiveParser">
	/// </seealso>
	public sealed class IdentifyTwoFlagUnionAsAggregateFlagDirectiveParser:ASingleDirectiveParser
	{
		
		
		/// <summary> Returns number of arguments this parser supports.</summary>
		public override int getArgumentCount()
		{
			return 3;
		}
		
		/// <summary> Return the directives keyword</summary>
		public override System.String getDirectiveKeyword()
		{
			return "IdentifyTwoFlagUnionAsAggregateFlag:";
		}
		
		/// <summary> Return the normative help message for the parser</summary>
		public override ILocalizableMessage getHelpMessage(System.String keyword)
		{
			// This uses the same help key as the intersection form, because the argument layout is
			// the same.
			return new FormattedLocalizableMessage("Diagnos_Parsing_Expected_Syntax_Help_Message", new FormattedLocalizableMessage("Diagnos_Parsing_2Flags_Flag_Arguments_Syntax_Key", getDirectiveKeyword()));
		}
		
		/// <summary> Parse the provided directive into a complete directive object
		///           model.
		///           <p>
		///           The directive is of the form<br>
		///           <code> IdentifyTwoFlagUnionAsAggregateFlag: FlagName1 FlagName2 FlagName3 </code>
		///           <br>
		///           where parameters are specified as:
		///           <ul>
		///           <li><code>FlagName1</code> - name of aggregate flag to be set if
		///           either <code>FlagName2</code> or <code>FlagName3</code> are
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
			// Argument 0 is the aggregate flag that is set when either of the flags in arguments 1
			// and 2 is set. Only the first position carries a different meaning.
			FlagName flagName = FlagName.getFlagName(arguments[0]);
			FlagName flagName2 = FlagName.getFlagName(arguments[1]);
			FlagName flagName3 = FlagName.getFlagName(arguments[2]);
			return new IdentifyTwoFlagUnionAsAggregateFlagDirective(source, lineNumber, flagName, flagName2, flagName3);
		}
	}
}
