using System;
using System.Text;

using MelsabexStringBuilder = com.melsabex.util.MelsabexStringBuilder;
using IntroscopeConstants = com.melsabex.introscope.api.IntroscopeConstants;
using KESESpecifierConstants = com.melsabex.introscope.spec.server.KESESpecifierConstants;
using SystemGlue = com.melsabex.dotnetglue.java.lang.SystemGlue;

namespace com.melsabex.introscope.agent.sqlagent
{
	/// <summary> This is an all static class that knows how to break down a sql string into it's tokens.</summary>
	public sealed class SQLTokenizer
	{
		
		private const int kTokenType_Whitespace = 5;
		private const int kTokenType_Digit = 6;
		private const int kTokenType_NonDigitNumber = 7;
		
		public const int kTokenType_None = - 1;
		public const int kTokenType_Character = 0;
		public const int kTokenType_Word = 1;
		public const int kTokenType_Number = 2;
		public const int kTokenType_QuotedString = 3;
		public const int kTokenType_EndOfString = 4;
		public const int kTokenType_OpenParenthesis = 10;
		public const int kTokenType_CloseParenthesis = 11;
		public const int kTokenType_QuestionMark = 12;
		public const int kTokenType_Comma = 13;
		public const int kTokenType_ResourceSeparator = 14;
		public const int kTokenType_MetricSeparator = 15;
		public const int kTokenType_AtSign = 16;

		/// <summary>
		/// Maps each character code from 0 to 255 to a token type. Entries not assigned in the
		/// static constructor stay 0, which is kTokenType_Character.
		/// </summary>
		private static readonly sbyte[] fCharacterType = new sbyte[256];
		private char[] fSource;
		private int fSrcLen;
		private int fStartIndex;
		private int fEndIndex;
		
		static SQLTokenizer()
		{
			
			// Default all unknown characters to type character
			
            // Numbers (48 to 57)
            for (int i = 48; i <= 57; i++)
            {
                // Private types 5 to 7 are only used inside the tokenizer; getNextTokenType never
                // returns them directly.
                fCharacterType[i] = kTokenType_Digit;
            }
            
            // ALLOW signed doubles -dots (ie -.45), ie list (45,-.45) should not error out
            fCharacterType[45] = kTokenType_NonDigitNumber;
            
            // signed doubles
            fCharacterType[46] = kTokenType_NonDigitNumber;     // handle floats

            // Lower Case (97 to 122)
            for (int i = 97; i <= 122; i++)
            {
                fCharacterType[i] = kTokenType_Word;
            }
            
            // Upper Case (65 to  90)
            for (int i = 65; i <= 90; i++)
            {
                fCharacterType[i] = kTokenType_Word;
            }
            
            // Allow for characters which correlate to letters in other languages.
            // This may not be encosompassed above in the Upper and Lower case ranges.
            for (int i = 160; i <= 255; i++)
            {
                // Codes 160 to 255 count as letters, so accented names stay inside one word token.
                fCharacterType[i] = kTokenType_Word;
            }
			
            fCharacterType[95] = kTokenType_Word; // Underscores are part of words
            
            // Determine if double quotes are allowed to be mixed into the sql.
            // This how we support protecting against double quotes in the sqltokenizer
            if (SystemGlue.getProperty("SQLAgentNormalizeDoubleQuoteString") != null)
            {
                fCharacterType[34] = kTokenType_QuotedString;                
            }
            else
            {
                fCharacterType[34] = kTokenType_Word;
            }
            fCharacterType[39] = kTokenType_QuotedString; // Single Quote
            
            // Whitespaces (0 to 32)
            for (int i = 0; i <= 32; i++)
            {
                // Assigned after the loops above, so every control code up to and including space
                // is whitespace.
                fCharacterType[i] = kTokenType_Whitespace;
            }
            
            // Parenthesis
            fCharacterType[(System.Int32) '('] = (sbyte) kTokenType_OpenParenthesis;
            fCharacterType[(System.Int32) ')'] = (sbyte) kTokenType_CloseParenthesis;
            
            // Question Mark
            fCharacterType[(System.Int32) '?'] = (sbyte) kTokenType_QuestionMark;
            
            // Comma
            fCharacterType[(System.Int32) ','] = (sbyte) kTokenType_Comma;
            
            // At Sign
            fCharacterType[(System.Int32) '@'] = (sbyte) kTokenType_AtSign;
            
            // Resource Separator
            fCharacterType[KESESpecifierConstants.kResourceSeparatorChar] = (sbyte) kTokenType_ResourceSeparator;
            
            // Metric Separator
            fCharacterType[KESESpecifierConstants.kMetricSeparatorChar] = (sbyte) kTokenType_MetricSeparator;
		}
		
		/// <summary>Construct an SQL tokenizer object around the given source.
		/// Returns: None
		/// 
		/// </summary>
		public SQLTokenizer(System.String source)
		{
			initialize(source);
		}
		
		/// <summary>Construct an SQL tokenizer object but not initialize it to any text string.
		/// 
		/// Returns: None
		/// 
		/// </summary>
		public SQLTokenizer()
		{
		}
		
		
		/// <summary>Initialize the SQL tokenizer object around the given source string.
		/// Returns: None
		/// 
		/// </summary>
		public void  initialize(System.String source)
		{
			fSrcLen = source.Length;
            // The buffer is reused and only grows, so tokenizing shorter strings later allocates
            // nothing; fSrcLen, not the array length, marks the end.
            if (fSource == null || fSource.Length < fSrcLen)
            {
                fSource = new char[fSrcLen];
            }
            global::SupportClass.GetCharsFromString(source, 0, fSrcLen, fSource, 0);
            
            // -1 makes the first getNextTokenType call start scanning at index 0.
            fStartIndex = - 1;
            fEndIndex = - 1;
		}
		
		/*
		* Returns the char at the index.
		*/
		private char getChar(int index)
		{
			return fSource[index];
		}
		
		/*
		* Returns the type of the character.
		*/
		private int getType(char ch)
		{
			// Characters above 255 have no table entry and are treated as word characters.
			if (ch >= 256)
			{
				return kTokenType_Word;
			}
            return (fCharacterType[ch]);
		}
		
		/*
		* Returns true if the character is a digit.
		*/
		private bool isDigit(char ch)
		{
			return getType(ch) == kTokenType_Digit;
		}

        /// <summary>
		/// Append the current token as text to the StringBuffer.
		/// <P>
		/// The text is appended completely in upper case. This is
		/// done to facilitate easy comparison later on.
		/// 
		/// </summary>
		/// <param name="buffer">The StringBuffer to which the
		/// token is to be appended.
		/// 
		/// Returns: None
		/// 
		/// </param>
		public void  appendCurrentTextToBuffer(StringBuilder buffer)
		{
			// Both indexes are inclusive, so a single-character token has equal start and end.
			for (int i = fStartIndex; i <= fEndIndex; i++)
			{
				buffer.Append(System.Char.ToUpper(getChar(i)));
			}
		}

        /// <summary>
        /// Append the current token as text to the MelsabexStringBuilder.
        /// <P>
        /// The text is appended completely in upper case. This is
        /// done to facilitate easy comparison later on.
        /// 
        /// </summary>
        /// <param name="buffer">The StringBuffer to which the
        /// token is to be appended.
        /// 
        /// Returns: None
        /// 
        /// </param>
        public void appendCurrentTextToBuffer(MelsabexStringBuilder buffer)
        {
            for (int i = fStartIndex; i <= fEndIndex; i++)
            {
                buffer.append(System.Char.ToUpper(getChar(i)));
            }
        }
		
		/// <summary>Returns the current character as a char.
		/// 
		/// Returns: char
		/// 
		/// </summary>
		public char getCurrentCharacter()
		{
			// Reads at the start index, so it is only meaningful after a token has been returned.
			return System.Char.ToUpper(getChar(getStartIndex()));
		}
		
		/// <summary>Returns the start index of the token in the underlying string.
		/// 
		/// Returns: int
		/// 
		/// </summary>
		public int getStartIndex()
		{
			return fStartIndex;
		}
		
		/// <summary>Returns the end index of the token in the underlying string.
		/// 
		/// Returns: int
		/// 
		/// </summary>
		public int getEndIndex()
		{
			return fEndIndex;
		}
		
		/// <summary>
		/// Get the next token type.
		/// <P>
		/// This is the most complicated part of the SQLTokenizer class,
		/// and you have the following white-space rules to take into account
		/// when trying to understand/debug the code:
		/// <OL>
		/// <LI>the start index of the current token may be
		/// arrived at after skipping over whitespace characters</LI>
		/// <LI>the end index of the current token is always the first
		/// char of the current token (depending on the token type
		/// this is not necessarily or the only char of the current
		/// token, but that is given for easy semantic understanding
		/// of how the token type is determined).</LI>
		/// <LI>the nextnum for the following token is conservatively
		/// always assumed to start on the next char, so if the next
		/// token returned is a whitespace, this might need some thought
		/// in the logic than for other types of tokens.</LI>
		/// <LI>when the comma character (or any other single char token
		/// types such as parentheses, etc.)  happens to be the same char
		/// as the following token's first char, that is perfectly valid
		/// for that following token to use that char.</LI>
		/// </OL>
		/// <P>
		/// 
		/// </summary>
		/// <returns> The type of the next token
		/// </returns>
		public int getNextTokenType()
		{
			int srcLen = fSrcLen;
			
			// The end index equals fSrcLen only after the input has run out, so further calls keep
			// returning end of string.
			if (fEndIndex == fSrcLen)
				return kTokenType_EndOfString;
			
			fStartIndex = fEndIndex + 1;
			
			while (fStartIndex < srcLen)
			{
				char ch = getChar(fStartIndex);
				int chType = getType(ch);
				
				switch (chType)
				{
					
					case kTokenType_Whitespace: 
                        {
                            // Skip all the Whitespace
                            fStartIndex++;
                            break;
                        }
					
					case kTokenType_Digit: 
					case kTokenType_NonDigitNumber: 
                        {
                            return handleNumber(ch, srcLen);
                        }
					
					
					case kTokenType_QuotedString: 
                        {
                            return handleQuotedString(ch, srcLen);
                        }
					
					
					case kTokenType_Word: 
                        {
                            return handleWord(ch, srcLen);
                        }
					
					
					// Other types, such as parentheses and separators, are one-character tokens
					// returned with their own type code.
					default:
                        {
                            fEndIndex = fStartIndex;
                            return chType;
                        }
					
				}
			}
			
			// Reached when only whitespace is left; this puts the end index at fSrcLen, so the
			// next call returns at once.
			fEndIndex = fStartIndex;
			return kTokenType_EndOfString;
		}
		
		/*
		*
		* This is the easiest case to handle - all numbers are treated equally
		* and just return kTokenTypeNumber.
		* 
        * You must handle numbers inside and outside parenthesis. We can not depend
        * on the reported number of paramaters.
        *
		* This it not true any longer, due to the fact that MySQL reports some max/min numbers
        * outside parenthesis with 18446744073709551615 and -18446744073709551616. To keep the cardinality
        * under control, we must normalize the reporting of values.
		*
        *
		*/
		private int handleNumber(char ch, int size)
		{
			bool hasDecimalPoint = false;

            int nextIndex = fStartIndex + 1;
			
			// A lone "-" or "." at the very end of the input is a character token; a lone digit
			// there is a number.
			if (nextIndex == size)
			{
				fEndIndex = fStartIndex; // There is just a sinqle - or .
				if (ch == '-' || ch == '.')
					return kTokenType_Character;
				return kTokenType_Number;
			}
			
			char nextChar = getChar(nextIndex);

            // MySQL sign is last char - 18446744073709551615-
            if (ch == '-')
            {
                // Special Case - A sign is only part of a number if a digit or a dot follows
                if (!(nextChar == '.' || isDigit(nextChar)))
                {
                    fEndIndex = fStartIndex;
                    return kTokenType_Character;
                }
            }
            // Float support. No other contraints. Also reported with no decimals as 0.0000, can not determine differenece
            else if (ch == '.')
            {
                if (!isDigit(nextChar))
                {                    
                    if (nextChar == '.')
                    {
                        // Looks two characters past the dot only when the input is long enough.
                        if (nextIndex + 1 < size && getChar(nextIndex + 1) == '.')
                        {
                            // Three dots in a row become one three-character word token.
                            fEndIndex = fStartIndex + 2;
                            return kTokenType_Word;
                        }
                    }
                    // Doesnt work if you have a pure float like this whole statement "13.53.92...09"
                    else if (!isDigit(nextChar))
                    {
                        fEndIndex = fStartIndex;
                        return kTokenType_Character;
                    }
                }
                // Records the leading dot, so ".5.6" ends after ".5".
                hasDecimalPoint = true;
            }
            // HEX (MySQL supported, e.g. 0x12AF). Handle Uppercase and lowercase in unison
            else if (ch == '0' && (nextChar == 'x' || nextChar == 'X'))
            {
                // When "0x" ends the input, only "0" becomes the number token; the "x" is left for
                // the next token.
                if (nextIndex + 1 == size)
                {
                    // Valid stripping
                    fEndIndex = nextIndex - 1;
                    return kTokenType_Number;
                }
                // Bump up one if added an x (assume ok)
                nextChar = getChar(++nextIndex);
                // Consumes hex digits in either case. For example, "0x12AF " ends at F, giving a
                // six-character number token.
                while (isDigit(nextChar) || (nextChar >= 'A' && nextChar <= 'F') || (nextChar >= 'a' && nextChar <= 'f'))
                {
                    if (++nextIndex == size)
                        break;
                    nextChar = getChar(nextIndex);
                }
                // Done
                fEndIndex = nextIndex - 1;
                return kTokenType_Number;
            }
			
			// Accepts at most one decimal point. For example, "21.22.55" yields the number "21.22"
			// and the scan resumes at the second dot.
			while (isDigit(nextChar) || (nextChar == '.' && !hasDecimalPoint))
			{
				// Only one decimal point, "21.22.55.66" Not a valid float (us and DB2) Hex we ignore/mis-understand.
				if (nextChar == '.')
					hasDecimalPoint = true;

                // Stops at the end of the input; nextIndex then equals size, so the end index
                // below is the last character.
                if (++nextIndex == size)
                    break;

                nextChar = getChar(nextIndex);
			}

            // The next is  reset
			fEndIndex = nextIndex - 1;
			
			return kTokenType_Number;
		}
		
		/*
		*
		* Quoted strings must be word for word excepting that the single quote character '
		* If you specify a backslash '\' (us, do not double up like java), that is escape char for the next one
		*/
		private int handleQuotedString(char ch, int size)
		{
			
			int nextNum = fStartIndex + 1;
			
			if (nextNum == size)
			{
				fEndIndex = fStartIndex;
				return kTokenType_QuotedString;
			}
			
			// Nothing between the '' so if empty just retun it
			char nextChar = ch;
			for (; nextNum < size; nextNum++)
			{
				// Escape a string demarcator with a backslash '  
				nextChar = getChar(nextNum);
				// A backslash makes the loop skip the character after it, so an escaped quote does
				// not close the string.
				if (nextChar == '\\' && nextNum < size - 1)
				{
                    nextNum++;		// We do not want the next identifer that is what we want
				}
				
				// This covers situations where we have '''' are equal to ' and we return from the function
                if (nextChar == ch && nextNum < size - 1)
                {
                    nextNum++;
                    nextChar = getChar(nextNum);
                    if (nextChar != ch)
                        break;
                }
			}
			
			// The end index lands on the closing quote when one was found; otherwise the token
			// runs to the last character scanned.
			fEndIndex = nextNum - 1;
			
			return kTokenType_QuotedString;
		}
		
		
		/*
		*
		* This handles what we think of as a word like 'user_table'
		* complete with underscores or digits.
		*
		*/
		private int handleWord(char ch, int size)
		{
			
			int nextNum = fStartIndex + 1;
			
			while (nextNum < size)
			{
				int type = getType(getChar(nextNum));
				// Digits, minus signs and dots continue a word, so "a-b" and "t1.col" each come
				// out as one word token.
				if ((type == kTokenType_Word) ||
                    (type == kTokenType_Digit) || (type == kTokenType_NonDigitNumber))
				{
					nextNum++;
				}
				else
				{
					fEndIndex = nextNum - 1;
					return kTokenType_Word;
				}
			}
			
			// Don't think this is usually hit. Usually last step builds to start index == size, exit
			fEndIndex = nextNum - 1;
			return kTokenType_Word;
		}
	}
}
