using System;

namespace com.melsabex.diagnos.cmp.directives.parser
{
	
	using IClassSchemaPolicy = com.melsabex.util.classfile.IClassSchemaPolicy;
	using IClassName = com.melsabex.util.classfile.IClassName;
	using IMethodName = com.melsabex.util.classfile.IMethodName;
	using FormattedLocalizableMessage = com.melsabex.util.text.FormattedLocalizableMessage;
	using ILocalizableMessage = com.melsabex.util.text.ILocalizableMessage;
	
	
	/// <summary> Parser for the "DoNotSkipMethodForClass: ClassName MethodName" directive.
	/// </summary>
	/// <seealso cref="DoNotSkipMethodForClassDirective">
	/// </seealso>
	/// <seealso cref="DirectiveParser">
	/// </seealso>
	public sealed class DoNotSkipMethodForClassDirectiveParser:ASingleDirectiveParser
	{
		
		/// <summary> Returns number of arguments this parser supports.</summary>
		public override int getArgumentCount()
		{
			return 2;
		}
		
		/// <summary> Return the directives keyword</summary>
		public override System.String getDirectiveKeyword()
		{
			return "DoNotSkipMethodForClass:";
		}
		
		/// <summary> Return the normative help message for the parser</summary>
		public override ILocalizableMessage getHelpMessage(System.String keyword)
		{
			// The help message names the class-argument syntax, even though this directive also
			// takes a method name.
			return new FormattedLocalizableMessage("Diagnos_Parsing_Expected_Syntax_Help_Message", new FormattedLocalizableMessage("Diagnos_Parsing_Class_Argument_Syntax_Key", getDirectiveKeyword()));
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
			// Two tokens are expected: argument 0 is resolved as a class name and argument 1 as a
			// method name. If fewer tokens are supplied, indexing arguments[1] fails here.
			IClassName targetClassName = schemaPolicy.getClassName(arguments[0]);
			IMethodName methodName = schemaPolicy.getMethodName(arguments[1]);
			return new DoNotSkipMethodForClassDirective(source, lineNumber, targetClassName, methodName);
		}
	}
}
