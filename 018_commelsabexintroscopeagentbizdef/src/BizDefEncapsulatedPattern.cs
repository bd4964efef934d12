/*
 * Wraps one wildcard pattern string and builds regular-expression forms from it on demand. Each
 * '*' becomes the group "(.*)", and some forms also backslash-escape regex metacharacters or
 * lowercase the text. Each derived form is computed on its first request and cached in its own
 * field, so later calls return the stored string. Equality and hash code depend only on the
 * original text.
 */
namespace com.melsabex.introscope.agent.bizdef {
	using System.Text;
	
	public sealed class BizDefEncapsulatedPattern {
		/// <summary>
		/// The text given to the constructor; every cached form is derived from it, and it is never
		/// reassigned.
		/// </summary>
		private string fPattern;
		private string fReplacedEscapedPattern;
		private string fReplacedPattern;
		private string fToLowerCasePattern;
		private string fToLowerCaseReplacedPattern;
		private string fToLowerCaseOnlyPattern;
		
		
		
		public BizDefEncapsulatedPattern(string originalPattern) {
			fPattern = originalPattern;
		}
		
		public string getPattern() {
			return fPattern;
		}
		
		
		
		public string getReplacedPattern() {
			if (fReplacedPattern == null) {
				// Metacharacters other than '*' are left raw here, so "a.b*" gives "a.b(.*)" and
				// the '.' still matches any character.
				fReplacedPattern = replace(fPattern, "*", "(.*)");
			}
			return fReplacedPattern;
		}
		
		public string getReplacedEscapedPattern() {
			if (fReplacedEscapedPattern == null) {
				// Escaping runs before replacement so the inserted group is never escaped, and
				// "a.b*" gives "a\.b(.*)".
				fReplacedEscapedPattern =
					replace(
						escapeUnsupportedRegexChars(getPattern()),
						"*",
						"(.*)");
			}
			return fReplacedEscapedPattern;
		}
		
		public string getLowerCaseReplacedEscapedPattern() {
			if (fToLowerCasePattern == null) {
				fToLowerCasePattern =
					replace(
						escapeUnsupportedRegexChars(getPattern().ToLower()),
						"*",
						"(.*)");
			}
			return fToLowerCasePattern;
		}

		
		
		
		public string getLowercaseOnlyPattern() {
			if (fToLowerCaseOnlyPattern == null) {
				fToLowerCaseOnlyPattern = getPattern().ToLower();
			}
			return fToLowerCaseOnlyPattern;
		}
		
		public string getLowercaseReplacedPattern() {
			if (fToLowerCaseReplacedPattern == null) {
				// Lowercasing after replacement leaves the inserted group unchanged because "(.*)"
				// contains no letters.
				fToLowerCaseReplacedPattern = getReplacedPattern().ToLower();
			}
			return fToLowerCaseReplacedPattern;
		}
		
		private static string escapeUnsupportedRegexChars(string clearText) {
			// Each input character adds at most one backslash, so twice the input length is enough
			// capacity.
			StringBuilder tempBuffer =
				new StringBuilder(clearText.Length * 2);
			
			char[] characters = clearText.ToCharArray();
			
			for (int loop_1 = 0; loop_1 < clearText.Length; ++loop_1) {
				if (requiresUnsupportedEscape(characters[loop_1])) {
					tempBuffer.Append("\\");
				}
				tempBuffer.Append(characters[loop_1]);
			}
			
			return tempBuffer.ToString();
		}
		
		/// <summary>
		/// '*' is not in this list, so wildcards reach replace() unescaped.
		/// </summary>
		private static bool requiresUnsupportedEscape(char inputCharacter) {
			switch (inputCharacter) {
			case '$':
			case '&':
			case '(':
			case ')':
			case '+':
			case '-':
			case '.':
			case '?':
			case '[':
			case '\\':
			case ']':
			case '^':
			case '{':
			case '|':
			case '}':
				return true;
			default:
				return false;
			}
		}
		
		private static string replace(string source, string pattern, string replace) {
			if (source != null) {
				int pattern_length = pattern.Length;
				StringBuilder replace_result = new StringBuilder(pattern_length * 2);
				int pattern_position = -1;
				int last_position = 0;
				// Scanning resumes just past each match, so inserted text is never rescanned;
				// replacing "*" in "a*b*" gives "a(.*)b(.*)". A null source yields an empty
				// string.
				while ((pattern_position = source.IndexOf(pattern, last_position)) != -1) {
					replace_result.Append(source.Substring(last_position, pattern_position - last_position));
					replace_result.Append(replace);
					last_position = pattern_position + pattern_length;
				}
				replace_result.Append(source.Substring(last_position));
				return replace_result.ToString();
			} else {
				return "";
			}
		}
		
		public override string ToString() {
			return fPattern;
		}
		
		public override bool Equals(object b) {
			// This compares the stored string with the argument, so a pattern equals a plain
			// string with the same text and another BizDefEncapsulatedPattern with the same text.
			BizDefEncapsulatedPattern other = b as BizDefEncapsulatedPattern;
			if (other != null) {
				return fPattern.Equals(other.fPattern);
			}
			return fPattern.Equals(b);
		}
		
		public override int GetHashCode() {
			return fPattern.GetHashCode();
		}
	}
}
