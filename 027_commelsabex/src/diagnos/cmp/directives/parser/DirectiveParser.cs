using System;


namespace com.melsabex.diagnos.cmp.directives.parser
{
	
	using ICompilerPersonality = com.melsabex.diagnos.personality.ICompilerPersonality;
	using ClassFileException = com.melsabex.util.classfile.ClassFileException;
	using IClassSchemaPolicy = com.melsabex.util.classfile.IClassSchemaPolicy;
	using ALocalizableException = com.melsabex.util.text.ALocalizableException;
	using FormattedLocalizableMessage = com.melsabex.util.text.FormattedLocalizableMessage;
	using ILocalizableMessage = com.melsabex.util.text.ILocalizableMessage;
	using LocalizedMessage = com.melsabex.util.text.LocalizedMessage;
	using HashMapGlue = com.melsabex.dotnetglue.java.util.HashMapGlue;
	using MapGlue = com.melsabex.dotnetglue.java.util.MapGlue;
	using VectorGlue = com.melsabex.dotnetglue.java.util.VectorGlue;
	
	
	/// <summary> The primary parser class responsible for converting directive text
	///           into directive objects. Incorporates further parsing of individual directives
	///           and their arguments through the use of
	///           ISingleDirectiveParser responsibilities.
	///           
	/// </summary>
	/// <seealso cref="com.melsabex.diagnos.cmp.directives.IDirective">
	/// </seealso>
	public class DirectiveParser
	{
		
		/// <summary> fixed message used within syntax exception</summary>
		private const System.String kUnsupportedCharacterMessage = "Syntax Error - Directive contains unsupported character: ";
		
		/// <summary> tokenizer value for a word token</summary>
		private const int kWordToken = -3;
		
		/// <summary> tokenizer value for the end of a line</summary>
		private const int kEndOfLineToken = 10;
		
		/// <summary> tokenizer value for the end of the stream</summary>
		private const int kEndOfFileToken = -1;
		
		/// <summary> singleton directive to parser lookup</summary>
		private static MapGlue sDirectivesLookup;
		
		/// <summary> the singleton unknown directive parser</summary>
		private static ISingleDirectiveParser sUnknownDirectiveParser = null;
		
		/// <summary> Cannot instantiate DirectiveParser - all methods are static.</summary>
		private DirectiveParser()
		{
		}
		
		/// <summary> Create a lookup (map) of the directive to the parser.</summary>
		private static void  buildDirectivesLookup()
		{
			// Runs once from the static constructor, so the map and the fallback parser exist
			// before any parse call. The fallback is set here, not at its declaration, and parse
			// reads it on every call.
			sDirectivesLookup = new HashMapGlue();
			sUnknownDirectiveParser = new UnknownDirectiveParser();
			// Keywords are stored lower-cased, so a later parser that shares a keyword replaces
			// the earlier entry in the map. The order of registration therefore decides which
			// parser wins a duplicate.
			addDirectiveParser(new InstrumentPointDirectiveParser());
			addDirectiveParser(new SubstituteClassDirectiveParser());
			addDirectiveParser(new SubstituteStaticFieldDirectiveParser());
			addDirectiveParser(new SubstituteStaticMethodDirectiveParser());
			addDirectiveParser(new InstrumentTraceClassDirectiveParser());
			
			addDirectiveParser(new SkipClassDirectiveParser());
			addDirectiveParser(new SkipMethodForClassDirectiveParser());
			addDirectiveParser(new DoNotSkipMethodForClassDirectiveParser());
			addDirectiveParser(new SkipMethodForFlagDirectiveParser());
			addDirectiveParser(new SkipStaticMethodsForFlagDirectiveParser());
			addDirectiveParser(new SkipPackageDirectiveParser());
			addDirectiveParser(new SkipPackagePrefixDirectiveParser());
			addDirectiveParser(new SkipAssemblyDirectiveParser());
			addDirectiveParser(new SkipAssemblyPrefixDirectiveParser());
			addDirectiveParser(new SkipAssemblyPrefixForFlagDirectiveParser());
			addDirectiveParser(new SkipAssemblyForFlagDirectiveParser());
			addDirectiveParser(new SetFlagDirectiveParser());
			addDirectiveParser(new TurnOnFlagDirectiveParser());
			addDirectiveParser(new TurnOffFlagDirectiveParser());
			addDirectiveParser(new MarkFlagNotToggledDirectiveParser());
			
			addDirectiveParser(new IdentifyExactClassDirectiveParser());
			addDirectiveParser(new IdentifyInheritedClassDirectiveParser());
			addDirectiveParser(new IdentifyDeepInheritedClassDirectiveParser());
			addDirectiveParser(new IdentifyMatchingClassesDirectiveParser());
			addDirectiveParser(new IdentifyCorbaClassDirectiveParser());
			addDirectiveParser(new IdentifyFlagDirectiveParser());
			addDirectiveParser(new IdentifyAllClassesDirectiveParser());
			addDirectiveParser(new IdentifyTwoFlagUnionAsAggregateFlagDirectiveParser());
			addDirectiveParser(new IdentifyTwoFlagIntersectionAsAggregateFlagDirectiveParser());
			addDirectiveParser(new IdentifyAnnotatedClassDirectiveParser());
			addDirectiveParser(new IdentifyInheritedAnnotatedClassDirectiveParser());
			addDirectiveParser(new IdentifyDeepInheritedAnnotatedClassDirectiveParser());
			
			addDirectiveParser(new SubstituteClassIfFlaggedDirectiveParser());
			addDirectiveParser(new SubstituteStaticFieldIfFlaggedDirectiveParser());
			addDirectiveParser(new SubstituteStaticMethodIfFlaggedDirectiveParser());
			addDirectiveParser(new SetTracerClassMappingDirectiveParser());
			addDirectiveParser(new SetTracerOrderingDirectiveParser());
			addDirectiveParser(new SetTracerParameterDirectiveParser());
			addDirectiveParser(new SubstituteResultIfFlaggedDirectiveParser());
			addDirectiveParser(new SubstituteResultByNamedProxyIfFlaggedDirectiveParser());
			addDirectiveParser(new NoticeConstructorCompletionIfFlaggedDirectiveParser());
			addDirectiveParser(new NoticeObjectCreationIfFlaggedDirectiveParser());
			addDirectiveParser(new NoticeFieldAssignmentIfFlaggedDirectiveParser());
			addDirectiveParser(new NoticeScopedObjectCreationIfFlaggedDirectiveParser());
			addDirectiveParser(new NoticeScopedFieldAssignmentIfFlaggedDirectiveParser());
			
			addDirectiveParser(new SkipAnnotatedForFlagDirectiveParser());
			addDirectiveParser(new SkipIfInheritedForFlagDirectiveParser());
			addDirectiveParser(new SkipClassForFlagDirectiveParser());
			addDirectiveParser(new SkipPackageForFlagDirectiveParser());
			addDirectiveParser(new SkipPackagePrefixForFlagDirectiveParser());
			addDirectiveParser(new SkipNamespacePrefixForFlagDirectiveParser());
			
			addDirectiveParser(new InstrumentBootstrapClassDirectiveParser());
			addDirectiveParser(new TraceAllMethodsExactClassDirectiveParser());
			addDirectiveParser(new TraceAllMethodsIfInheritsDirectiveParser());
			addDirectiveParser(new TraceAllMethodsIfCorbaDirectiveParser());
			addDirectiveParser(new TraceAllMethodsIfFlaggedDirectiveParser());
			addDirectiveParser(new TraceAllComplexMethodsIfFlaggedDirectiveParser());
			addDirectiveParser(new TraceAllComplexMethodsWithThresholdIfFlaggedDirectiveParser());
			addDirectiveParser(new TraceComplexMethodsIfFlaggedDirectiveParser());
			addDirectiveParser(new TraceComplexMethodsWithParametersIfFlaggedDirectiveParser());
			addDirectiveParser(new TraceComplexMethodsWithThresholdIfFlaggedDirectiveParser());
			addDirectiveParser(new TraceRemoteMethodsExactClassDirectiveParser());
			addDirectiveParser(new TraceRemoteMethodsIfInheritsDirectiveParser());
			addDirectiveParser(new TraceRemoteMethodsIfCorbaDirectiveParser());
			addDirectiveParser(new TraceRemoteMethodsIfFlaggedDirectiveParser());
			addDirectiveParser(new TraceOneMethodExactClassDirectiveParser());
			addDirectiveParser(new TraceOneMethodExactClassLabeledDirectiveParser());
			addDirectiveParser(new ConditionallyTraceOneMethodExactClassLabeledDirectiveParser());
			addDirectiveParser(new TraceOneMethodIfInheritsLabeledDirectiveParser());
			addDirectiveParser(new ConditionallyTraceOneMethodIfInheritsLabeledDirectiveParser());
			addDirectiveParser(new TraceOneMethodIfInheritsDirectiveParser());
			addDirectiveParser(new TraceOneMethodIfCorbaDirectiveParser());
			addDirectiveParser(new TraceOneMethodIfFlaggedDirectiveParser());
			addDirectiveParser(new TraceOneMethodWithParametersExactClassDirectiveParser());
			addDirectiveParser(new TraceOneMethodWithParametersIfInheritsDirectiveParser());
			addDirectiveParser(new TraceOneMethodWithParametersIfCorbaDirectiveParser());
			addDirectiveParser(new TraceOneMethodWithParametersIfFlaggedDirectiveParser());
			
			addDirectiveParser(new TraceAllMethodsWithThresholdIfFlaggedDirectiveParser());
			addDirectiveParser(new TraceAllMethodsWithThresholdExactClassDirectiveParser());
			addDirectiveParser(new TraceOneMethodWithThresholdIfFlaggedDirectiveParser());
			addDirectiveParser(new TraceOneMethodWithThresholdExactClassDirectiveParser());
			addDirectiveParser(new TraceAnnotatedMethodsIfFlaggedDirectiveParser());
			addDirectiveParser(new TraceAnnotatedMethodsWithParametersIfFlaggedDirectiveParser());
			addDirectiveParser(new TraceMatchingMethodsWithParametersIfFlaggedDirectiveParser());
			addDirectiveParser(new TraceAllMethodsWithParametersIfFlaggedDirectiveParser());
			addDirectiveParser(new SkipDynamicInstrumentationClassDirectiveParser());
			addDirectiveParser(new SkipDynamicInstrumentationPackageDirectiveParser());
			addDirectiveParser(new SkipDynamicInstrumentationPackagePrefixDirectiveParser());
			addDirectiveParser(new SkipDynamicInstrumentationAssemblyDirectiveParser());
			addDirectiveParser(new SkipDynamicInstrumentationAssemblyPrefixDirectiveParser());
			addDirectiveParser(new SkipIntelligentInstrumentationPackagePrefixDirectiveParser());
			addDirectiveParser(new IncludeIntelligentInstrumentationPackagePrefixDirectiveParser());
		}
		
		
		/// <summary> This solution caters to a singleton comparator and generic parsing
		///           visitor implementation. There are some shortcomings with
		///           indirectly supporting different parsers based
		///           on directive and moderate conversions involved during
		///           registration but we saved some time for now this way.
		///          
		///           Eventually, we may consider a scheme to support
		///           mapping based upon multiple keys (or HashMap keys based
		///           upon other keys).
		/// 
		/// </summary>
		/// <param name="parser">directive parser to register.
		/// </param>
		private static void  addDirectiveParser(ISingleDirectiveParser parser)
		{
			// An aliased parser returns several keywords, and each one is mapped to this same
			// parser instance, so the parser is shared across all its aliases.
			System.String[] keywords = parser.ISingleDirectiveParser_getDirectiveKeywords();
			
			com.melsabex.wilyassert.Assertion.melsabexAssert(keywords != null);
			
			for (int i = 0; i < keywords.Length; i++)
			{
				// Lower-casing here and in getDirectiveParser makes keyword lookup
				// case-insensitive. For example, "IDENTIFYCLASSAS:" and "identifyclassas:" both
				// find the same parser.
				System.String currentKeyword = keywords[i].ToLower();
				
				com.melsabex.wilyassert.Assertion.melsabexAssert(currentKeyword.Length > 0);
				
				// A put on a keyword already in the map replaces the earlier parser without any
				// error.
				sDirectivesLookup.put(currentKeyword, parser);
			}
		}
		
		/// <summary> Provide lookup capability into the parser for the provide keyword.
		/// </summary>
		/// <param name="token">directive keyword.
		/// </param>
		private static ISingleDirectiveParser getDirectiveParser(System.String token)
		{
			// Any keyword that has no registered parser falls back to the unknown-directive parser
			// instead of returning null. Callers can therefore always call methods on the result.
			ISingleDirectiveParser parser = (ISingleDirectiveParser) sDirectivesLookup.getValue(token.ToLower());
			if (null == parser)
			{
				parser = sUnknownDirectiveParser;
			}
			return parser;
		}
		
		/// <summary> Builds a directive object model based upon provided directive text.
		///           
		///           <p>
		///           If the provided keyword does not support the arguments provided,
		///           an exception will be thrown detailing the syntactical issue.
		///           
		///           <p>
		///           If no keyword is supplied, i.e. an empty directive, null will
		///           be returned.
		/// 
		/// </summary>
		/// <param name="personality">specific compiler configuration.
		/// </param>
		/// <param name="directive">directive text to parse.
		/// </param>
		/// <returns> Valid directive or null if empty string provided.
		/// </returns>
		/// <exception cref="DGParserException">If the directive text contains syntax errors.
		/// </exception>
		public static IDirective parse(ICompilerPersonality personality, System.String directive)
		{
			return parse(personality, directive, null, - 1);
		}
		
		/// <summary> Version of parse which supplies a source location of the input
		///           directive.
		/// 
		/// </summary>
		/// <param name="personality">specific compiler configuration.
		/// </param>
		/// <param name="sourceDirective">input string of directive definition.
		/// </param>
		/// <param name="sourceFile">source file of definition.
		/// </param>
		/// <param name="lineNumber">source line number
		/// 
		/// </param>
		/// <returns>Return directive based upon provided contents, null returned if empty string is provided.
		/// </returns>
		/// <exception cref="DGParserException">If the directive text contains syntax errors.
		/// </exception>
		public static IDirective parse(ICompilerPersonality personality, System.String sourceDirective, System.String sourceFile, int lineNumber)
		{
			// This starts as the unknown parser so the catch blocks always have a parser to ask
			// for help text, even when the failure happens during tokenizing, before a keyword is
			// known.
			ISingleDirectiveParser parser = sUnknownDirectiveParser;
			System.String keyword = null;
			try
			{
				SupportClass.StreamTokenizerSupport tokenizer = getTokenizer(sourceDirective);
				// The keyword comes back null when the line is blank or only a comment. In that
				// case no parser is called and the method returns null.
				keyword = getKeyword(sourceDirective, tokenizer);
				
				if (null != keyword)
				{
					// Arguments are read before the parser is looked up. An unsupported character
					// in an argument is therefore reported with the unknown parser's help, not the
					// keyword's.
					System.String[] arguments = getArguments(sourceDirective, tokenizer);
					
					parser = getDirectiveParser(keyword);
					// The argument array is passed in exactly as tokenized. Any checking of how
					// many arguments there are is left to the parser.
					return parser.ISingleDirectiveParser_parseDirective(personality.getClassSchemaPolicy(), keyword, arguments, sourceFile, lineNumber);
				}
			}
			catch (ClassFileException e)
			{
				// Each of these exception types is rethrown as a DGParserException that carries
				// the keyword's help text and the source location. rethrowWrappedException always
				// throws, so the final return is reached only for an empty directive.
				rethrowWrappedException(e, parser, keyword, sourceFile, lineNumber);
			}
			catch (DGParserException e)
			{
				rethrowWrappedException(e, parser, keyword, sourceFile, lineNumber);
			}
			catch (InvalidDirectiveException e)
			{
				rethrowWrappedException(e, parser, keyword, sourceFile, lineNumber);
			}
			return null;
		}
		
		
		/// <summary> Prepare a tokenizer for the provided directive.
		/// </summary>
		/// <param name="directive">directive to be parsed.
		/// </param>
		/// <returns> Directive value which can be iterated over.
		/// </returns>
		private static SupportClass.StreamTokenizerSupport getTokenizer(System.String directive)
		{
			SupportClass.StreamTokenizerSupport tokenizer = new SupportClass.StreamTokenizerSupport(directive);

			initializeStream(tokenizer);
			return tokenizer;
		}
		
		/// <summary> Obtain the directive keyword from the tokenized directive.
		/// </summary>
		/// <param name="directive">full directive definition
		/// </param>
		/// <param name="tokenizer">parsed directive
		/// 
		/// </param>
		/// <returns> First token found.
		/// </returns>
		private static System.String getKeyword(System.String directive, SupportClass.StreamTokenizerSupport tokenizer)
		{
			// The first token is taken as the keyword, with its trailing colon included. For
			// example, "IdentifyClassAs: Foo bar" gives the keyword "IdentifyClassAs:".
			System.String token = getToken(tokenizer);
			
			return token;
		}
		
		/// <summary> Determine the individual arguments present within the tokenized
		///           directive.
		/// 
		/// </summary>
		/// <param name="directive">directive to parse.
		/// </param>
		/// <param name="tokenizer">parsed stream.
		/// 
		/// </param>
		/// <returns> Arguments extracted from the directive.
		/// </returns>
		private static System.String[] getArguments(System.String directive, SupportClass.StreamTokenizerSupport tokenizer)
		{
			VectorGlue tokens = new VectorGlue();
			System.String nextToken = null;

            // This collects tokens until the end of the line or the end of the text. With the '#'
            // comment character set, anything after '#' gives no arguments.
            while ((nextToken = getToken(tokenizer)) != null)
            {
                tokens.add(nextToken);
            }
			
			System.String[] tokenList = new System.String[tokens.size()];
			tokens.copyInto(tokenList);
			return tokenList;
		}
		
		
		/// <summary> Obtain the next token from the tokenizer.
		/// 
		/// </summary>
		/// <param name="tokenizer">source of content
		/// 
		/// </param>
		/// <returns> token or throws syntax error if invalid token obtained.
		/// </returns>
		private static System.String getToken(SupportClass.StreamTokenizerSupport tokenizer)
		{
			// The token is a word, a quoted string whose type is its quote character, end of line
			// or end of file. Any other value is a single character that is not a word character,
			// so it is rejected.
			int currentToken = tokenizer.NextToken();
			if (kWordToken == currentToken || '"' == currentToken || '\'' == currentToken)
			{
				// For a quoted token, sval holds the text inside the quotes. This lets an argument
				// contain whitespace or characters that are not word characters.
				return tokenizer.sval;
			}
			else if (kEndOfLineToken != currentToken && kEndOfFileToken != currentToken)
			{
				// The rejected character is put in both the plain and the localized message so the
				// user can see which character failed.
				System.String temp = Convert.ToString((char) currentToken);
				throw new DGParserException(kUnsupportedCharacterMessage + temp, new FormattedLocalizableMessage("Diagnos_Exception_Parsing_Unsupported_Character_Message", temp, false));
			}
			return null;
		}
		
		/// <summary> Prepares the stream tokenizer to handle the values presented within
		///           the directive.
		/// 
		/// </summary>
		/// <param name="tokenizer">data source.
		/// </param>
		private static void initializeStream(SupportClass.StreamTokenizerSupport tokenizer)
		{
			// The syntax is reset first so that only the character classes set below apply.
			// Without this, the tokenizer's default number parsing and other default character
			// classes would stay in effect.
			tokenizer.ResetSyntax();
			tokenizer.WordChars('a', 'z');
			tokenizer.WordChars('A', 'Z');
            // The range 160 through 255 is treated as word characters, so accented Latin-1 letters
            // can appear in names.
            tokenizer.WordChars(160, 255);
			// All control characters and space, 0 through 32, separate tokens. That range includes
			// newline, so kEndOfLineToken is never produced and a line break acts only as
			// whitespace.
			tokenizer.WhitespaceChars(0, 32);
			tokenizer.QuoteChar('"');
			tokenizer.QuoteChar('\'');
			// Everything from '#' to the end of the line is ignored, so a line holding only a
			// comment gives an empty directive.
			tokenizer.CommentChar('#');
			// Punctuation that appears in class, method, package and glob names is made part of
			// words, so a name such as "a.b.C$Inner" stays a single token.
			tokenizer.WordChars('/', '/');
			tokenizer.WordChars('\\', '\\');
			tokenizer.WordChars('.', '.');
			tokenizer.WordChars(':', ':');
			tokenizer.WordChars('_', '_');
			tokenizer.WordChars('-', '-');
			tokenizer.WordChars('0', '9');
			// The range '<' through '>' also takes in '=', so generic names and '=' are kept
			// inside word tokens.
			tokenizer.WordChars('<', '>');
			tokenizer.WordChars('$', '$');
			tokenizer.WordChars('+', '+');
			tokenizer.WordChars('`', '`');
			
			tokenizer.WordChars('(', '(');
			tokenizer.WordChars(')', ')');
			tokenizer.WordChars('/', '/');
			tokenizer.WordChars(';', ';');
			tokenizer.WordChars('[', '[');
			tokenizer.WordChars(']', ']');
			tokenizer.WordChars(',', ',');
			tokenizer.WordChars('!', '!');
			
			tokenizer.WordChars('&', '&');
			tokenizer.WordChars('*', '*');
			tokenizer.WordChars('{', '{');
			tokenizer.WordChars('}', '}');
			tokenizer.WordChars('|', '|');
		}
		
		/// <summary> Helper method for converting a lower-level exception to a DGParserException
		/// </summary>
		/// <param name="e">origin of failure.
		/// </param>
		private static void  rethrowWrappedException(ALocalizableException e, ISingleDirectiveParser parser, System.String keyword, System.String sourceFile, int lineNumber)
		{
			// The plain message always begins "Syntax Error:". The location prefix is added only
			// when a source file is known.
			System.String locationString = "Syntax Error: " + e.Message + ".";
			ILocalizableMessage localMessage = null;
			// Help text is added only when this parser provides it, so the unknown-directive
			// parser can leave it out.
			if (parser.ISingleDirectiveParser_hasHelpMessage())
			{
				localMessage = new FormattedLocalizableMessage("Diagnos_Exception_Parsing_Syntax_Error_With_Help_Wrapper", e.ILocalizableException_getLocalizableMessage(), parser.ISingleDirectiveParser_getHelpMessage(keyword));
			}
			else
			{
				localMessage = new FormattedLocalizableMessage("Diagnos_Exception_Parsing_Syntax_Error_Wrapper", e.ILocalizableException_getLocalizableMessage());
			}
			
			// Location is added only when sourceFile is non-null. The single-argument parse
			// overload passes null and -1, so the line number -1 never appears in a message.
			if (sourceFile != null)
			{
				// Example: "(rules.pbd:12) Syntax Error: bad."
				locationString = "(" + sourceFile + ":" + lineNumber + ") " + locationString;
				localMessage = new FormattedLocalizableMessage("Diagnos_Exception_Parsing_Location_Specific_Wrapper", new LocalizedMessage(sourceFile), new LocalizedMessage(Convert.ToString(lineNumber)), localMessage);
			}
			
			// The original exception is kept as the inner exception, and the location-aware
			// message is passed on for localization.
			throw new DGParserException(locationString, e, localMessage);
		}
		static DirectiveParser()
		{
			buildDirectivesLookup();
		}
	}
}
