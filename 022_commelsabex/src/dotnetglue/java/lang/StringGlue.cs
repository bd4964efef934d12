using System;
using System.Text;
using System.Text.RegularExpressions;
using com.melsabex.dotnetglue.java.util.regex;
using Regex = System.Text.RegularExpressions.Regex;


namespace com.melsabex.dotnetglue.java.lang
{
	public abstract class StringGlue
	{
		private StringGlue()
		{
		}

		public static bool equalsIgnoreCase(String first, String second)
		{
			// Compares uppercase forms under the current culture. A null argument throws.
			return first.ToUpper().Equals(second.ToUpper());
		}

		public static String replaceAll(String source, String regex, String replacement)
		{
			// The regex uses PatternGlue syntax, and $ and \ in the replacement keep their special
			// meaning.
			return PatternGlue.compile(regex).matcher(source).replaceAll(replacement);
		}

        public static String replace(String source, String target, String replacement)
        {
            // The target matches literally, and the replacement is quoted so $ and \ are copied as
            // typed.
            return PatternGlue.compile(Regex.Escape(target)).matcher(source).replaceAll(quoteReplacement(replacement));
        }

        /**
         * Returns a literal replacement <code>String</code> for the specified
         * <code>String</code>.
         *
         * This method produces a <code>String</code> that will work
         * as a literal replacement <code>s</code> in the
         * <code>appendReplacement</code> method of the {@link Matcher} class.
         * The <code>String</code> produced will match the sequence of characters
         * in <code>s</code> treated as a literal sequence. Slashes ('\') and
         * dollar signs ('$') will be given no special meaning.
         *
         * @param  s The string to be literalized
         * @return  A literal string replacement
         */
        public static String quoteReplacement(String s)
        {
            // Returns s unchanged when it holds neither special character, avoiding a copy.
            if ((s.IndexOf('\\') == -1) && (s.IndexOf('$') == -1))
                return s;
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                // Regex.Replace reads only $ as special: each $ becomes $$, and \ is copied as it is,
                // so a$b turns into a$$b.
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
