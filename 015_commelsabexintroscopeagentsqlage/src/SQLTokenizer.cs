using System;
using System.Text;

using com.melsabex.introscope.spec.server;
using com.melsabex.util;
using com.melsabex.dotnetglue.java.lang;

namespace com.melsabex.introscope.agent.sqlagent
{
  /// <summary>
  /// Splits SQL text into tokens in place over a reusable character buffer, so one tokenizer can
  /// scan several statements without new allocations.
  /// </summary>
  public sealed class SQLTokenizer
  {
    private static readonly sbyte[] fCharacterType;
    private char[] fSource;
    private int fSrcLen;
    private int fStartIndex;
    private int fEndIndex;
    
    public const int kTokenType_None = - 1;
    public const int kTokenType_Character = 0;
    public const int kTokenType_Word = 1;
    public const int kTokenType_Number = 2;
    public const int kTokenType_QuotedString = 3;
    public const int kTokenType_EndOfString = 4;
    private const int kTokenType_Whitespace = 5;
    private const int kTokenType_Digit = 6;
    private const int kTokenType_NonDigitNumber = 7;
    
    public const int kTokenType_OpenParenthesis = 10;
    public const int kTokenType_CloseParenthesis = 11;
    
    public const int kTokenType_QuestionMark = 12;
    public const int kTokenType_Comma = 13;
    
    public const int kTokenType_ResourceSeparator = 14;
    public const int kTokenType_MetricSeparator = 15;
    
    public const int kTokenType_AtSign = 16;

    static SQLTokenizer()
    {
      // The lookup table covers only codes 0 to 255; getType treats every higher character as a
      // word character.
      fCharacterType = new sbyte[256];

      //	Note: it would be nice if this was a .Net char instead of an integer, but the
      //  compiler barfs on those with a message about string switches being integer.

      for (int i = Convert.ToInt32('a'); i <= Convert.ToInt32('z'); i++)
        fCharacterType[i] = kTokenType_Word;

      for (int i = Convert.ToInt32('A'); i <= Convert.ToInt32('Z'); i++)
        fCharacterType[i] = kTokenType_Word;

      // Latin-1 letters from 0xA0 upward count as word characters, so accented identifiers stay as
      // one token.
      for (int i = Convert.ToInt32('\u00a0'); i <= Convert.ToInt32('\u00ff'); i++)
        fCharacterType[i] = kTokenType_Word;

      fCharacterType[Convert.ToInt32('_')] = kTokenType_Word;

      // Double quotes are handled as quoted strings only when this system property is set;
      // otherwise they are part of a word, so quoted identifiers keep their text.
      if (SystemGlue.getProperty("SQLAgentNormalizeDoubleQuoteString") != null)
        fCharacterType[Convert.ToInt32('"')] = kTokenType_QuotedString;
      else
        fCharacterType[Convert.ToInt32('"')] = kTokenType_Word;

      fCharacterType[Convert.ToInt32('\'')] = kTokenType_QuotedString;

      for (int i = Convert.ToInt32('0'); i <= Convert.ToInt32('9'); i++)
        fCharacterType[i] = kTokenType_Digit;

      fCharacterType[Convert.ToInt32('-')] = kTokenType_NonDigitNumber;
      fCharacterType[Convert.ToInt32('.')] = kTokenType_NonDigitNumber;

      // Every control character up to and including space counts as whitespace.
      for (int i = 0; i <= Convert.ToInt32(' '); i++)
        fCharacterType[i] = kTokenType_Whitespace;

      fCharacterType[Convert.ToInt32('(')] = kTokenType_OpenParenthesis;
      fCharacterType[Convert.ToInt32(')')] = kTokenType_CloseParenthesis;
      fCharacterType[Convert.ToInt32('?')] = kTokenType_QuestionMark;
      fCharacterType[Convert.ToInt32(',')] = kTokenType_Comma;
      fCharacterType[Convert.ToInt32('@')] = kTokenType_AtSign;
      // These are set last, so if a separator char shares a code with an earlier entry, the
      // separator type wins.
      fCharacterType[Convert.ToInt32(KESESpecifierConstants.kResourceSeparatorChar)] = kTokenType_ResourceSeparator;
      fCharacterType[Convert.ToInt32(KESESpecifierConstants.kMetricSeparatorChar)] = kTokenType_MetricSeparator;
    }

    public SQLTokenizer(string source)
    {
      initialize(source);
    }

		
    public SQLTokenizer()
    {
    }

    /// <summary>
    /// The buffer is only enlarged, never shrunk, so fSource may be longer than fSrcLen; always
    /// bound reads by fSrcLen.
    /// </summary>
    public void initialize(string source)
    {
      fSrcLen = source.Length;

      if (fSource == null || fSource.Length < fSrcLen)
        fSource = new char[fSrcLen];

      SupportClass.GetCharsFromString(source, 0, fSrcLen, fSource, 0);
      // Both indexes start at -1, so the first getNextTokenType begins scanning at index 0.
      fStartIndex = - 1;
      fEndIndex = - 1;
    }
    
    private char getChar(int index)
    {
      return fSource[index];
    }
    
    private int getType(char ch)
    {
      if (Convert.ToInt32(ch) >= 256)
        return kTokenType_Word;
      return (int) fCharacterType[Convert.ToInt32(ch)];
    }
    
    private bool isDigit(char ch)
    {
      return (getType(ch) == kTokenType_Digit?true:false);
    }
    
    public void  appendCurrentTextToBuffer(StringBuilder buffer)
    {
      // Token text is uppercased as it is copied, so case differences disappear in normalized
      // names.
      for (int i = fStartIndex; i <= fEndIndex; i++)
        buffer.Append(Char.ToUpper(getChar(i)));
    }

    //	Optimized version for use with MelsabexStringBuilder.
      
    public void appendCurrentTextToBuffer(MelsabexStringBuilder buffer)
    {
	    for (int i = fStartIndex; i <= fEndIndex; i++)
	    	buffer.append(Char.ToUpper(getChar(i)));
	  }
    
    public char getCurrentCharacter()
    {
      return Char.ToUpper(getChar(getStartIndex()));
    }
    
    public int getStartIndex()
    {
      return fStartIndex;
    }
    
    public int getEndIndex()
    {
      return fEndIndex;
    }

    public int getNextTokenType()
    {
      int size = fSrcLen;

      //		If we are already at the end, return.

      if (fEndIndex == size)
        return SQLTokenizer.kTokenType_EndOfString;

      fStartIndex = fEndIndex + 1;
	

      while (fStartIndex < size)
      {
				char ch = getChar(fStartIndex);
				int type = getType(ch);
				
		switch (type)
        {
          case kTokenType_Whitespace: 
            fStartIndex++;

            break;

          case kTokenType_Digit: 
          case kTokenType_NonDigitNumber: 
            return handleNumber(ch, size);

          case kTokenType_QuotedString: 
            return handleQuotedString(ch, size);

          case kTokenType_Word: 
            return handleWord(ch, size);

          default: 
            // Any other character becomes a single-character token, and its table type is returned
            // as the token type.
            fEndIndex = fStartIndex;
            return type;
        }
      }

      fEndIndex = fStartIndex;
      return SQLTokenizer.kTokenType_EndOfString;
    }

    private int handleNumber(char ch, int size)
    {
      bool foundDecimalPoint = false;
      int index = fStartIndex + 1;

      if (index == size)
      {
        fEndIndex = fStartIndex;

        // A lone '-' or '.' at the very end is a plain character, while a lone final digit is a
        // number.
        if (ch == '-' || ch == '.')
          return SQLTokenizer.kTokenType_Character;
        else
          return SQLTokenizer.kTokenType_Number;
      }

      char chNext = getChar(index);

      if (ch == '-')
      {
        if (chNext == '.' || isDigit(chNext))
        {

          // A minus sign is part of the number only when a digit or '.' follows it, so "-5" and
          // "-.5" are numbers and "a - b" keeps '-' as a character.
          while (isDigit(chNext) || (chNext == '.' && !foundDecimalPoint))
          {
            if (chNext == '.')
              foundDecimalPoint = true;

            if (++index == size)
              break;

            chNext = getChar(index);
          }

          fEndIndex = index - 1;
          return SQLTokenizer.kTokenType_Number;
        }

        fEndIndex = fStartIndex;
        return SQLTokenizer.kTokenType_Character;
      }

      if (ch == '.')
      {
        if (!isDigit(chNext))
        {
          if (chNext == '.')
          {
            //  See if its an SQL Server range
            //  We already know ch is a '.'.  I'm not sure
            //  we can have something like '.#'.
            if (index + 1 < size && getChar(index + 1) == '.')
            {
              // Three dots become a single three-character word token.
              fEndIndex = fStartIndex + 2;
              return SQLTokenizer.kTokenType_Word;
            }
          }
          else if (!isDigit(chNext))
          {
            fEndIndex = fStartIndex;
            return SQLTokenizer.kTokenType_Character;
          }
        }

        // The leading '.' has already used up the one decimal point allowed, so ".5.6" splits into
        // ".5" and ".6".
        foundDecimalPoint = true;

        while (isDigit(chNext) || (chNext == '.' && !foundDecimalPoint))
        {
          if (chNext == '.')
            foundDecimalPoint = true;

          if (++index == size)
            break;

          chNext = getChar(index);
        }

        fEndIndex = index - 1;
        return SQLTokenizer.kTokenType_Number;
      }

      //  Seems that SQL Server allows things like 0x030401... i.e. hexnumber.

      if (ch == '0' && (chNext == 'x' || chNext == 'X'))
      {
        // For a trailing "0x" only the '0' is taken as the number, and the 'x' is left for the
        // next token.
        if (index + 1 == size)
        {
          fEndIndex = index - 1;
          return SQLTokenizer.kTokenType_Number;
        }

        chNext = getChar(++index);

        while (isDigit(chNext) || (chNext >= 'A' && chNext <= 'F') || (chNext >= 'a' && chNext <= 'f'))
        {
          if (++index == size)
            break;

          chNext = getChar(index);
        }

        fEndIndex = index - 1;
        return SQLTokenizer.kTokenType_Number;
      }

      // Only one decimal point is taken in, so "1.2.3" gives "1.2" and then ".3".
      while (isDigit(chNext) || (chNext == '.' && !foundDecimalPoint))
      {

        if (chNext == '.')
          foundDecimalPoint = true;

        if (++index == size)
          break;

        chNext = getChar(index);
      }

      fEndIndex = index - 1;
      return SQLTokenizer.kTokenType_Number;
    }

    //	This method parses the next quoted string starting with character ch.  It will
    //	properly handle the case where the string is quoted by the same character, e.g.
    //	the word "foo""bar" would be extracted as one entire string, whereas something
    //	like 'bar'xyzzy'foo' would extract 'bar' as one string and 'foo' as the second.
    //	Also, this method can handle strings escaped with the gay old backslash (i.e.
    //	"bar\"foo"yollyoper"drip").

    private int handleQuotedString(char ch, int size)
    {
      int index = fStartIndex + 1;

      //	This is to handle the absurd situation that we have a quote at the
      //	end of the string.

      if (index == size)
      {
        fEndIndex = fStartIndex;
        return SQLTokenizer.kTokenType_QuotedString;
      }

      char chLast = ch;

      //	This loop will terminate when we either hit the end of the string or
      //	we find a single quote character (i.e. one not followed by another quote).

      while (index < size)
      {
        chLast = getChar(index);

        // A backslash skips the next character, so an escaped quote does not end the string.
        if (chLast == '\\' && index < size - 1)
          index++;

        // A doubled quote stays inside the string; the loop stops at the first quote that is
        // followed by a different character.
        if (chLast == ch && index < size - 1)
        {
          index++;
          chLast = getChar(index);

          if (chLast != ch)
            break;
        }

        index++;
      }

      //	The token ends at the character before the loop index: the closing quote, or
      //	the last character of the text.

      fEndIndex = index - 1;

      return SQLTokenizer.kTokenType_QuotedString;
    }

    private int handleWord(char ch, int size)
    {
      int index = fStartIndex + 1;

      while (index < size)
      {

        // Once a word has started, digits, '-' and '.' stay in it, so "t1.col-2" is read as one
        // word.
        switch (getType(getChar(index)))
        {
          case SQLTokenizer.kTokenType_Word: 
          case kTokenType_Digit: 
          case kTokenType_NonDigitNumber: 
            index++;
            break;

          default: 
            fEndIndex = index - 1;
            return SQLTokenizer.kTokenType_Word;
        }
      }

      fEndIndex = index - 1;
      return SQLTokenizer.kTokenType_Word;
    }
  }
}
