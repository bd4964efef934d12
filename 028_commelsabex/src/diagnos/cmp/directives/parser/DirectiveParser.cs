/*
 * Turns one line of directive text into an IDirective by splitting it into a keyword and argument
 * tokens, then handing them to the parser registered for that keyword. A static constructor fills
 * one shared table from lowercased keyword to parser instance, so lookups ignore case and every
 * call to parse uses the same parser objects. parse builds a tokenizer with getTokenizer, reads
 * the keyword with getKeyword, collects the rest with getArguments, picks a parser with
 * getDirectiveParser, and asks that parser to build the directive with the personality's class
 * schema policy. A keyword missing from the table goes to the unknown-directive parser. Parse
 * failures are rewrapped by rethrowWrappedException into a DGParserException that carries help
 * text and, when known, the source location.
 */
using com.melsabex.wilyassert;
using com.melsabex.diagnos.cmp.directives;
using com.melsabex.diagnos.personality;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.classfile;
using com.melsabex.util.text;

namespace com.melsabex.diagnos.cmp.directives.parser
{
    public class DirectiveParser
    {
        /// <summary>
        /// Prefix for the plain-text form of the unsupported-character error. getToken builds the
        /// localized form of the same error from a resource key instead.
        /// </summary>
        private const string kUnsupportedCharacterMessage = "Syntax Error - Directive contains unsupported character: ";

        /// <summary>
        /// Maps each keyword, lowercased, to the parser that handles it. It is written only while
        /// the static constructor runs and is read by getDirectiveParser afterwards.
        /// </summary>
        private static MapGlue sDirectivesLookup;
        /// <summary>
        /// Fallback for keywords missing from sDirectivesLookup. parse also uses it for help text
        /// when an error arises before the real parser has been chosen.
        /// </summary>
        private static ISingleDirectiveParser sUnknownDirectiveParser;
        /// <summary>
        /// Runs once, before any static member is first used, so the table is complete before parse
        /// can look anything up.
        /// </summary>
        static DirectiveParser()
        {
            buildDirectivesLookup();
        }

        /// <summary>
        /// Private, so the class is never instantiated; every member is static.
        /// </summary>
        private DirectiveParser()
        {
        }

        /// <summary>
        /// Creates the table and the fallback parser, then registers one instance of each known
        /// directive parser. A parser that exposes several keywords, like the aliased ones, gets
        /// one table entry per keyword, all pointing at the same instance.
        /// </summary>
        private static void buildDirectivesLookup()
        {
            sDirectivesLookup = new HashMapGlue();
            sUnknownDirectiveParser = new UnknownDirectiveParser();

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

        /// <summary>
        /// Asks the parser for all its keywords through the interface and stores each one
        /// lowercased. For example, IdentifyAnnotatedClassAs: and IdentifyAttributeMarkedClassAs:
        /// become the two keys identifyannotatedclassas: and identifyattributemarkedclassas:, both
        /// pointing at one IdentifyAnnotatedClassDirectiveParser.
        /// </summary>
        private static void addDirectiveParser(ISingleDirectiveParser parser)
        {
            string[] keywords = parser.ISingleDirectiveParser_getDirectiveKeywords();
            Assertion.melsabexAssert(keywords != null);

            for (int i = 0; i < keywords.Length; i++)
            {
                string keyword = keywords[i].ToLower();
                // An empty key could only be matched by an empty quoted first token such as "", so
                // keywords are required to be non-empty after lowercasing.
                Assertion.melsabexAssert(keyword.Length > 0);
                sDirectivesLookup.put(keyword, parser);
            }
        }

        /// <summary>
        /// Lowercases the token the same way the keys were lowercased, so IDENTIFYALLCLASSESAS: and
        /// identifyAllClassesAs: find the same parser. A miss returns the shared unknown-directive
        /// parser instead of null, so parse never needs a null check.
        /// </summary>
        private static ISingleDirectiveParser getDirectiveParser(string token)
        {
            ISingleDirectiveParser directiveParser = (ISingleDirectiveParser)sDirectivesLookup.getValue(token.ToLower());
            if (directiveParser == null)
            {
                directiveParser = sUnknownDirectiveParser;
            }
            return directiveParser;
        }

        /// <summary>Parse the specified string into an instrumentation directive.</summary>
        /// <param name="directive">Directive to parse.</param>
        /// <returns>Instrumentation directive.</returns>
        /// <exception cref="DGParserException">Exception thanks to a bad directive.</exception>
        public static IDirective parse(ICompilerPersonality personality, string directive)
        {
            // Passes a null source file and line -1. With no source file, rethrowWrappedException
            // leaves the location prefix out of error messages, so the -1 never shows.
            return parse(personality, directive, null, -1);
        }

        /// <summary>Parse the specified string into an instrumentation directive.</summary>
        /// <param name="sourceDirective">Directive to parse.</param>
        /// <param name="sourceFile">Source file where the directive occurred.</param>
        /// <param name="lineNumber">Line in the source file where the directive occurred.</param>
        /// <returns>Instrumentation directive.</returns>
        /// <exception cref="DGParserException">Exception thanks to a bad directive.</exception>
        public static IDirective parse(ICompilerPersonality personality, string sourceDirective, string sourceFile, int lineNumber)
        {
            // Starts as the fallback parser because the real parser is looked up only after
            // getArguments succeeds. An unsupported character in the arguments of a known keyword
            // is therefore still wrapped with the unknown parser's help. keyword stays null if the
            // failure happens while the keyword itself is read.
            ISingleDirectiveParser directiveParser = sUnknownDirectiveParser;
            string keyword = null;

            try
            {
                // Lay out the directive as a stream of tokens(keyword and its arguments).
                SupportClass.StreamTokenizerSupport tokenizer = getTokenizer(sourceDirective);

                // Get the keyword.
                keyword = getKeyword(sourceDirective, tokenizer);
                // A null keyword means the text held no tokens, such as an empty line, only
                // whitespace, or only a # comment; that case falls through to return null, not an
                // error. Otherwise the arguments are passed on as read, with no count check here,
                // and the keyword keeps the user's original case.
                if (keyword != null)
                {
                    // Get each of the args.
                    string[] tokens = getArguments(sourceDirective, tokenizer);

                    // Retrieve the proper directiveData for the node token.
                    // If the token is unknown, then directiveParser will be
                    // some form of an unknown directive parser.
                    directiveParser = getDirectiveParser(keyword);

                    // Ask the directiveParser to parse the directive.
                    return directiveParser.ISingleDirectiveParser_parseDirective(personality.getClassSchemaPolicy(), keyword, tokens, sourceFile, lineNumber);
                }
            }
            catch (ClassFileException e)
            {
                // rethrowWrappedException always throws, so none of these catch blocks falls
                // through to the return below. All three exception types reach it as
                // ALocalizableException, while exceptions of any other type pass out of parse
                // unwrapped.
                rethrowWrappedException(e, directiveParser, keyword, sourceFile, lineNumber);
            }
            catch (DGParserException e)
            {
                rethrowWrappedException(e, directiveParser, keyword, sourceFile, lineNumber);
            }
            catch (InvalidDirectiveException e)
            {
                rethrowWrappedException(e, directiveParser, keyword, sourceFile, lineNumber);
            }


            // Reached only when no keyword was found, so callers get null for a line with nothing
            // to parse.
            return null;
        }

        /// <summary>
        /// Creates a tokenizer over the whole directive string and applies the character classes
        /// from initializeStream before any token is read.
        /// </summary>
        private static SupportClass.StreamTokenizerSupport getTokenizer(string directive)
        {
            SupportClass.StreamTokenizerSupport tokenizer = new SupportClass.StreamTokenizerSupport(directive);
            initializeStream(tokenizer);
            return tokenizer;
        }

        /// <summary>
        /// The keyword is simply the first token. Because ':' is a word character, a keyword and
        /// its trailing colon form one token: IdentifyAllClassesAs: x yields the keyword
        /// IdentifyAllClassesAs:, while IdentifyAllClassesAs : x yields IdentifyAllClassesAs, which
        /// falls to the unknown parser.
        /// </summary>
        private static string getKeyword(string directive, SupportClass.StreamTokenizerSupport tokenizer)
        {
            string tok = getToken(tokenizer);
            return tok;
        }

        /// <summary>
        /// Reads tokens until getToken returns null and copies them into an array in order, so a
        /// directive with no arguments yields an empty array, never null. For
        /// IdentifyTwoFlagUnionAsAggregateFlag: A 'B C' D the result is the three entries A, B C
        /// and D.
        /// </summary>
        private static string[] getArguments(string directive, SupportClass.StreamTokenizerSupport tokenizer)
        {
            // Get the remaining tokens.
            VectorGlue tokenList = new VectorGlue();
            string tok = null;
            while ((tok = getToken(tokenizer)) != null)
            {
                tokenList.add(tok);
            }

            // Convert tokenList into an array of strings.
            string[] tokens = new string[tokenList.size()];
            tokenList.copyInto(tokens);

            return tokens;
        }

        /// <summary>
        /// Returns the text of a word or a quoted string, returns null at end of input or on a
        /// newline token, and throws for any other token. Because initializeStream starts with
        /// ResetSyntax, every character not given a class is ordinary and lands in the throwing
        /// branch. For example, a@b gives the word a, then '@', which raises the
        /// unsupported-character error with message @.
        /// </summary>
        private static string getToken(SupportClass.StreamTokenizerSupport tokenizer)
        {
            int nextToken = tokenizer.NextToken();

            if (nextToken == SupportClass.StreamTokenizerSupport.TT_WORD || nextToken == '\"' || nextToken == '\'')
            {
                return tokenizer.sval;
            }
            else if (nextToken != '\n' && nextToken != SupportClass.StreamTokenizerSupport.TT_EOF)
            {
                // The offending character itself is reported, in both the plain message and the
                // localized one.
                string message = System.Convert.ToString((char)nextToken);
                // Thrown inside parse's try block, so callers receive it wrapped again with the
                // Syntax Error prefix and, if known, the location.
                throw new DGParserException(
                    kUnsupportedCharacterMessage + message,
                    new FormattedLocalizableMessage("Diagnos_Exception_Parsing_Unsupported_Character_Message", message, false));
            }
            return null;
        }

        /// <summary>
        /// Sets up the character classes of the directive grammar. ResetSyntax first makes every
        /// character ordinary. The later calls mark letters, digits, codes 160-255 and the listed
        /// punctuation as word characters, codes 0-32 as separators, both quote marks as string
        /// delimiters, and # as the start of a comment.
        /// </summary>
        private static void initializeStream(SupportClass.StreamTokenizerSupport tokenizer)
        {
            tokenizer.ResetSyntax();
            tokenizer.WordChars('a', 'z');
            tokenizer.WordChars('A', 'Z');
            tokenizer.WordChars(160, 255);
            // Space, tab, newline and the other control codes all fall in 0-32, so they only
            // separate tokens.
            tokenizer.WhitespaceChars(0, 32);
            // Both quote styles let an argument contain spaces or characters that would otherwise
            // be ordinary, such as 'a b' or "x@y".
            tokenizer.QuoteChar('"');
            tokenizer.QuoteChar('\'');
            // Everything from # onward is skipped, so a line that starts with # yields no keyword
            // and parse returns null.
            tokenizer.CommentChar('#');
            tokenizer.WordChars('/', '/');
            tokenizer.WordChars('\\', '\\');
            tokenizer.WordChars('.', '.');
            tokenizer.WordChars(':', ':');
            tokenizer.WordChars('_', '_');
            tokenizer.WordChars('-', '-');
            tokenizer.WordChars('0', '9');
            // This range covers '<', '=' and '>', so = can appear inside a word.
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
            // Characters not covered by any call above, such as @, ?, %, ^ and ~, stay ordinary
            // and make getToken throw when they appear outside quotes.
            tokenizer.WordChars('|', '|');
        }

        /// <summary>
        /// Always throws. It builds the plain message Syntax Error: &lt;inner message&gt;. and a
        /// localized counterpart. When the parser offers help for this keyword, it uses the
        /// help-wrapper resource and the parser's help text; otherwise it uses the plain wrapper.
        /// The original exception becomes the inner exception.
        /// </summary>
        private static void rethrowWrappedException(ALocalizableException e, ISingleDirectiveParser parser, string keyword, string sourceFile, int lineNumber)
        {
            string wrappedMessage = "Syntax Error: " + e.Message + ".";
            ILocalizableMessage wrappedLocalizableMessage = null;
            if (parser.ISingleDirectiveParser_hasHelpMessage())
            {
                // The keyword keeps the user's case, and it is null if the failure came while the
                // keyword was being read.
                wrappedLocalizableMessage = new FormattedLocalizableMessage("Diagnos_Exception_Parsing_Syntax_Error_With_Help_Wrapper", e.ILocalizableException_getLocalizableMessage(), parser.ISingleDirectiveParser_getHelpMessage(keyword));
            }
            else
            {
                wrappedLocalizableMessage = new FormattedLocalizableMessage("Diagnos_Exception_Parsing_Syntax_Error_Wrapper", e.ILocalizableException_getLocalizableMessage());
            }

            if (sourceFile != null)
            {
                wrappedMessage = "(" + sourceFile + ":" + lineNumber + ") " + wrappedMessage;
                wrappedLocalizableMessage = new FormattedLocalizableMessage("Diagnos_Exception_Parsing_Location_Specific_Wrapper", new LocalizedMessage(sourceFile), new LocalizedMessage(System.Convert.ToString(lineNumber)), wrappedLocalizableMessage);
            }

            throw new DGParserException(
                wrappedMessage,
                e,
                wrappedLocalizableMessage);
        }
    }
}
