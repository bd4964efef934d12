using System;

namespace com.melsabex.dotnetglue.java.lang
{
	/// <summary>
	/// Java-style boxed char and the java.lang.Character helpers the code calls.
	/// </summary>
	public class CharacterGlue : IBoxable
	{
		private readonly char fValue;

		public CharacterGlue(char value)
		{
			fValue = value;
		}

		public char charValue()
		{
			return fValue;
		}

		/// <summary>
		/// Value of ch as a digit in radix (2 to 36), or -1 when it is none, as Character.digit.
		/// </summary>
		public static int digit(char ch, int radix)
		{
			int value;
			if (ch >= '0' && ch <= '9')
				value = ch - '0';
			else if (ch >= 'a' && ch <= 'z')
				value = ch - 'a' + 10;
			else if (ch >= 'A' && ch <= 'Z')
				value = ch - 'A' + 10;
			else if (Char.IsDigit(ch))
				value = (int)Char.GetNumericValue(ch);
			else
				return -1;
			return (radix >= 2 && radix <= 36 && value < radix) ? value : -1;
		}

		/// <summary>
		/// Letters, currency symbols and connecting punctuation such as '_' may start a Java name.
		/// </summary>
		public static bool isJavaIdentifierStart(char ch)
		{
			System.Globalization.UnicodeCategory c = Char.GetUnicodeCategory(ch);
			return Char.IsLetter(ch) || c == System.Globalization.UnicodeCategory.LetterNumber
				|| c == System.Globalization.UnicodeCategory.CurrencySymbol
				|| c == System.Globalization.UnicodeCategory.ConnectorPunctuation;
		}

		/// <summary>
		/// As isJavaIdentifierStart, plus digits and combining marks.
		/// </summary>
		public static bool isJavaIdentifierPart(char ch)
		{
			System.Globalization.UnicodeCategory c = Char.GetUnicodeCategory(ch);
			return isJavaIdentifierStart(ch) || Char.IsDigit(ch)
				|| c == System.Globalization.UnicodeCategory.NonSpacingMark
				|| c == System.Globalization.UnicodeCategory.SpacingCombiningMark;
		}

		public object generateDotNetAutoBoxedObject()
		{
			return fValue;
		}

		public override String ToString()
		{
			return fValue.ToString();
		}

		public override bool Equals(object o)
		{
			return (o is CharacterGlue) && ((CharacterGlue)o).fValue == fValue;
		}

		public override int GetHashCode()
		{
			return fValue;
		}
	}
}
