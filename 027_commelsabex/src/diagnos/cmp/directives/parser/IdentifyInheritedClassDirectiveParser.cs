using System;

namespace com.melsabex.diagnos.cmp.directives.parser
{
	
	using IClassName = com.melsabex.util.classfile.IClassName;
	using IClassSchemaPolicy = com.melsabex.util.classfile.IClassSchemaPolicy;
	using FormattedLocalizableMessage = com.melsabex.util.text.FormattedLocalizableMessage;
	using ILocalizableMessage = com.melsabex.util.text.ILocalizableMessage;
	
	
	/// <summary> Parser for the "IdentifyInheritedAs: ClassName FlagName" directive.
	///           <p>
	///           This directive is of the form<br>
	///           <code> IdentifyInheritedAs: ClassName FlagName</code><br>
	///           where parameters are specified as:
	///           <ul>
	///           <li><code>ClassName</code> - name of the class to identify, without
	///           a package.
	///           <li><code>FlagName</code> - name of the flag to be set.
	///           </ul>
	/// 
	/// </summary>
	/// <seealso cref="IdentifyInheritedClassDirective">
	/// </seealso>
	/// <seealso cref="DirectiveParser">
	/// </seealso>
	public sealed class IdentifyInheritedClassDirectiveParser:ASingleDirectiveParser
	{
		
		/// <summary> Returns number of arguments this parser supports.</summary>
		public override int getArgumentCount()
		{
			return 2;
		}
		
		/// <summary> Return the directives keyword</summary>
		public override System.String getDirectiveKeyword()
		{
			return "IdentifyInheritedAs:";
		}
		
		/// <summary> Return the normative help message for the parser</summary>
		public override ILocalizableMessage getHelpMessage(System.String keyword)
		{
			// The help for the fixed keyword shows the class-then-flag form.
			return new FormattedLocalizableMessage("Diagnos_Parsing_Expected_Syntax_Help_Message", new FormattedLocalizableMessage("Diagnos_Parsing_Class_Flag_Arguments_Syntax_Key", getDirectiveKeyword()));
		}
		
		/// <summary> Parse the provided directive into a complete directive object
		///           model.
		///           <p>
		///           The directive is of the form<br>
		///           <code> IdentifyInheritedAs: ClassName FlagName</code><br>
		///           where parameters are specified as:
		///           <ul>
		///           <li><code>ClassName</code> - name of the class to identify, without
		///           a package.
		///           <li><code>FlagName</code> - name of the flag to be set.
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
			// The class name is resolved through the schema policy, and the flag is taken from
			// argument 1.
			IClassName targetClassName = schemaPolicy.getClassName(arguments[0]);
			FlagName flagName = FlagName.getFlagName(arguments[1]);
			return new IdentifyInheritedClassDirective(source, lineNumber, targetClassName, flagName);
		}
	}
}
