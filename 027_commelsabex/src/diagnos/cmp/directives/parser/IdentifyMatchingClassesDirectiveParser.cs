using System;

namespace com.melsabex.diagnos.cmp.directives.parser
{
	
	using IClassSchemaPolicy = com.melsabex.util.classfile.IClassSchemaPolicy;
	using FormattedLocalizableMessage = com.melsabex.util.text.FormattedLocalizableMessage;
	using ILocalizableMessage = com.melsabex.util.text.ILocalizableMessage;
	
	
	/// <summary> Parser to handle <code> IdentifyMatchingClassesAs:</code> directive.
	///           <p>
	///           This directive is of the form<br>
	///           <code> IdentifyMatchingClassesAs: globbedClassName FlagName</code><br>
	///           where parameters are specified as:
	///           <ul>
	///           <li><code>globbedClassName</code> - name of the globbed class to
	///           identify, with package(s) (unless in the root package)
	///           <li><code>FlagName</code> - name of the flag to be set.
	///           </ul>
	///           
	/// 
	/// </summary>
	/// <seealso cref="IdentifyMatchingClassesDirective">
	/// </seealso>
	/// <seealso cref="DirectiveParser">
	/// </seealso>
	public sealed class IdentifyMatchingClassesDirectiveParser:ASingleDirectiveParser
	{
		
		/// <summary> Returns number of arguments this parser supports.</summary>
		public override int getArgumentCount()
		{
			return 2;
		}
		
		/// <summary> Return the directives keyword</summary>
		public override System.String getDirectiveKeyword()
		{
			return "IdentifyMatchingClassesAs:";
		}
		
		/// <summary> Return the normative help message for the parser</summary>
		public override ILocalizableMessage getHelpMessage(System.String keyword)
		{
			// The help describes the glob-then-flag syntax.
			return new FormattedLocalizableMessage("Diagnos_Parsing_Expected_Syntax_Help_Message", new FormattedLocalizableMessage("Diagnos_Parsing_Glob_Flag_Arguments_Syntax_Key", getDirectiveKeyword()));
		}
		
		/// <summary> Parse the provided directive into a complete directive object
		///           model.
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
			// The glob is kept as raw text and not resolved through the schema policy, so wildcard
			// characters reach the directive unchanged.
			System.String globbedClassName = arguments[0];
			FlagName flagName = FlagName.getFlagName(arguments[1]);
			return new IdentifyMatchingClassDirective(source, lineNumber, globbedClassName, flagName);
		}
	}
}
