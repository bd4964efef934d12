/*
 * Static helpers for Java-style string calls. The regex methods delegate to PatternGlue, and
 * replace treats both the target and the replacement as literal text.
 */
using System.Text;
using com.melsabex.dotnetglue.java.util.regex;

namespace com.melsabex.dotnetglue.java.lang
{
    public abstract class StringGlue
    {
        private StringGlue()
        {
        }

        public static bool equalsIgnoreCase(string first, string second)
        {
            // Compares upper-cased copies using the current culture; a null argument throws
            // NullReferenceException.
            return (first.ToUpper().Equals(second.ToUpper()));
        }

        public static string replaceAll(string source, string regex, string replacement)
        {
            return PatternGlue.compile(regex).matcher(source).replaceAll(replacement);
        }

        public static string replace(string source, string target, string replacement)
        {
            // LITERAL makes the target match as plain text, and quoteReplacement stops '$' in the
            // replacement from being read as a substitution.
            return PatternGlue.compile(target, PatternGlue.LITERAL).matcher(source).replaceAll(quoteReplacement(replacement));
        }

        /// <summary>
        /// Returns the input instance unchanged when it has nothing to escape. For example, "a$b"
        /// becomes "a$$b", the form Regex.Replace copies as "a$b".
        /// </summary>
        public static string quoteReplacement(string s)
        {
            if ((s.IndexOf('\\') == -1) && (s.IndexOf('$') == -1))
                return s;
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                // A backslash is copied as one character because .NET replacement text gives it no
                // special meaning; only '$' needs doubling.
                if (c == '\\')
                {
                    sb.Append('\\');
                }
                else if (c == '$')
                {
                    sb.Append('$');
                    sb.Append('$');
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }
    }
}
