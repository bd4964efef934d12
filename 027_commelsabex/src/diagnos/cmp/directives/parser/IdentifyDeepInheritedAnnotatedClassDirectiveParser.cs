using System;

namespace com.melsabex.diagnos.cmp.directives.parser
{
	
    using IClassName = com.melsabex.util.classfile.IClassName;
    using IClassSchemaPolicy = com.melsabex.util.classfile.IClassSchemaPolicy;
    using FormattedLocalizableMessage = com.melsabex.util.text.FormattedLocalizableMessage;
    using ILocalizableMessage = com.melsabex.util.text.ILocalizableMessage;
	
	
	/// <summary> Parser for the "IdentifyDeepInheritedAnnotatedClassAs: FullClassName FlagName"
	///           directive.
	///           <p>
	///           This directive is of the form<br>
	///           <code> IdentifyDeepInheritedAnnotatedClassAs: FullClassName FlagName</code><br>
	///           where parameters are specified as:
	///           <ul>
	///           <li><code>FullClassName</code> - fully qualified classname.
	///           <li><code>FlagName</code> - name of flag to be set.
	///           </ul>
	/// 
	/// </summary>
	/// <seealso cref="IdentifyDeepInheritedAnnotatedClassDirective">
	/// </seealso>
	/// <seealso cref="DirectiveParser">
	/// </seealso>
    public class IdentifyDeepInheritedAnnotatedClassDirectiveParser : AAliasedDirectiveParser
	{
		/// <summary> Returns number of arguments this parser supports.</summary>
		public override int getArgumentCount()
		{
			return 2;
		}
		
		/// <summary> Gets all handled keywords of this parser.</summary>
		public override System.String[] getDirectiveKeywords()
		{
			// The "Annotated" and "AttributeMarked" spellings are aliases for the same directive.
			System.String[] keywords = new System.String[]{"IdentifyDeepInheritedAnnotatedClassAs:", "IdentifyDeepInheritedAttributeMarkedClassAs:"};
			return keywords;
		}
		
		/// <summary> Return the normative help message for the parser</summary>
		public override ILocalizableMessage getHelpMessage(System.String keyword)
		{
			// The help shows whichever alias appears in the failing line.
			return new FormattedLocalizableMessage("Diagnos_Parsing_Expected_Syntax_Help_Message", new FormattedLocalizableMessage("Diagnos_Parsing_Class_Flag_Arguments_Syntax_Key", keyword));
		}
		
		/// <summary> Parse the provided directive into a complete directive object
		///           model.
		///           <p>
		///           The directive is of the form<br>
		///           <code> IdentifyDeepInheritedAnnotatedClassAs: FullClassName FlagName</code><br>
		///           where parameters are specified as:
		///           <ul>
		///           <li><code>FullClassName</code> - fully qualified classname.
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
			// Argument 0 is the class and argument 1 is the flag. Swapping their order would
			// resolve the flag text as a class name.
			IClassName targetClassName = schemaPolicy.getClassName(arguments[0]);
			FlagName flagName = FlagName.getFlagName(arguments[1]);
			return new IdentifyDeepInheritedAnnotatedClassDirective(source, lineNumber, targetClassName, flagName);
		}
	}
}
