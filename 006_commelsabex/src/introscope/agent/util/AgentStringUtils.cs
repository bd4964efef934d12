using System;

namespace com.melsabex.introscope.agent.util
{

    /// <summary> 
    /// Class to hold all of our static string methods. 
    /// </summary>
    public class AgentStringUtils
    {
        /// <summary>  Private constructor to prevent instantiation. </summary>
        private AgentStringUtils()
        {
        }

        /// <summary> Splits the given string on the first index of the given character.
        /// If the given string is null, or doesn't contain this character,
        /// the returned array consists of 1 element; the string passed in.
        /// If the passed in string contain the character more than once, the preceeding
        /// occurances of the character get returned  in the first element of the returned array.
        /// All proceeding occurances of the character in the given string are returned in
        /// the second element of the returned array. If the given character occurs at the
        /// last index of the given field, a one element array is returned.
        ///
    	/// </summary>
        /// <param name="s">the string to split.
        /// </param>
        /// <param name="ch">the character to split on.
        /// </param>
        /// <returns>
        /// </returns>
        public static string[] splitOnIndexOf(string s, char ch)
        {
            // Null short-circuits to a one-element array holding null, so IndexOf is never called
            // on a null string. A missing character gives index -1, which splitOnIndex also turns
            // into a one-element array.
            return s == null ? new string[]{s} : splitOnIndex(s, s.IndexOf(ch));
        }
	
        /// <summary> Splits the given string on the last index of the given character.
        /// If the given string is null, or doesn't contain this character,
        /// the returned array consists of 1 element; the string passed in.
        /// If the passed in string contain the character more than once, the preceeding
        /// occurances of the character get returned  in the first element of the returned array.
        /// All proceeding occurances of the character in the given string are returned in
        /// the second element of the returned array. If the given character occurs at the
        /// last index of the given field, a one element array is returned.
        ///
    	/// </summary>
        /// <param name="s">the string to split.
        /// </param>
        /// <param name="ch">the character to split on.
        /// </param>
        /// <returns>
        /// </returns>
        public static string[] splitOnLastIndexOf(string s, char ch)
        {
            // Same as splitOnIndexOf but uses the last occurrence, so "a.b.c" split on '.' gives
            // "a.b" and "c".
            return s == null ? new string[]{s} : splitOnIndex(s, s.LastIndexOf(ch));
        }
        /// <summary> <p><code>splitOnIndex</code> returns 
        /// a 2 element or one element String array. If the array is 2 element, 
        /// the first element is the string up to the given index. 
        /// All subsequent characters get put into the second element.
        /// <p>If the given String s is null,
        /// or the given index doesn't occur in the String s,
        /// a String array with s in the first index is 
        /// returned.
        ///
    	/// </summary>
        /// <param name="s">string to break into a String array.
        /// </param>
        /// <param name="i">index to split s on.
        /// </param>
        /// <returns>s
        /// </returns>
        public static string[] splitOnIndex(string s, int i)
        {
            // A delimiter in the last position also returns the whole string unsplit, so "abc:"
            // stays one element rather than becoming "abc" and an empty string.
            if (s == null || i < 0 || i >= s.Length - 1)
            {
                return new string[]{s};
            }
            string[] toks = new string[2];
            // The split character itself is dropped. For "key=val" with i = 3, the parts are "key"
            // (0..2) and "val" (4..end).
            toks[0] = s.Substring(0, (i) - (0));
            toks[1] = s.Substring(i + 1);
            return toks;
        }
    }
}
