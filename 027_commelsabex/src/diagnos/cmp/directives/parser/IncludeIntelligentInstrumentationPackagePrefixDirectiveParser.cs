using System;

namespace com.melsabex.diagnos.cmp.directives.parser
{
	
	using IClassSchemaPolicy = com.melsabex.util.classfile.IClassSchemaPolicy;
	using IPackagePrefix = com.melsabex.util.classfile.IPackagePrefix;
	using FormattedLocalizableMessage = com.melsabex.util.text.FormattedLocalizableMessage;
	using ILocalizableMessage = com.melsabex.util.text.ILocalizableMessage;
	
	
	/// <summary> Parser for the "IncludeIntelligentInstrumentationPackagePrefix: packagePrefix"
	///           directive.
	///           <p>
	///           This directive is of the form<br>
	///           <code> IncludeIntelligentInstrumentationPackagePrefix: packagePrefix</code><br>
	///           where parameters are specified as:
	///           <ul>
	///           <li><code>packagePrefix</code> - prefix string representing packages
	///           and classes that are desired to be intelligently traced.
	///           </ul>
	/// 
	/// </summary>
	/// <seealso cref="IncludeIntelligentInstrumentationPackagePrefixDirective">
	/// </seealso>
	/// <seealso cref="DirectiveParser">
	/// </seealso>
	public sealed class IncludeIntelligentInstrumentationPackagePrefixDirectiveParser:AAliasedDirectiveParser
	{
		
		/// <summary> Returns number of arguments this parser supports.</summary>
		public override int getArgumentCount()
		{
			return 1;
		}
		
		/// <summary> Gets all handled keywords of this parser.</summary>
		public override System.String[] getDirectiveKeywords()
		{
			// The Namespace and Package spellings are aliases. Both build the same package-prefix
			// directive.
			System.String[] keywords = new System.String[]{"IncludeIntelligentInstrumentationNamespacePrefix:", "IncludeIntelligentInstrumentationPackagePrefix:"};
			return keywords;
		}
		
		/// <summary> Return the normative help message for the parser</summary>
		public override ILocalizableMessage getHelpMessage(System.String keyword)
		{
			// The help shows the alias that was used, with the single prefix argument.
			return new FormattedLocalizableMessage("Diagnos_Parsing_Expected_Syntax_Help_Message", new FormattedLocalizableMessage("Diagnos_Parsing_PackagePrefix_Argument_Syntax_Key", keyword));
		}
		
		/// <summary> Parse the provided directive into a complete directive object
		///           model.
		///           <p>
		///           The directive is of the form<br>
		///           <code> IncludeIntelligentInstrumentationPackagePrefix: packagePrefix</code><br>
		///           where parameters are specified as:
		///           <ul>
		///           <li><code>packagePrefix</code> - prefix string representing packages
		///           and classes that are desired to be intelligently traced.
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
			// The prefix is resolved through the schema policy, which sets how the prefix text is
			// interpreted.
			IPackagePrefix packagePrefix = schemaPolicy.getPackagePrefix(arguments[0]);
			return new IncludeIntelligentInstrumentationPackagePrefixDirective(source, lineNumber, packagePrefix);
		}
	}
}
