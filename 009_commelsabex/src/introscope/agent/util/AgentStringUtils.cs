/*
 * Splits a string in two around one position, dropping that character. The IndexOf and LastIndexOf
 * variants find the first or last occurrence.
 */
using System;

namespace com.melsabex.introscope.agent.util
{
    public class AgentStringUtils
    {
        private AgentStringUtils()
        {}

        public static string[] splitOnIndexOf( string s, char ch ) 
        {
            return s == null ? new string[] { s } : splitOnIndex( s, s.IndexOf( ch ) );
        }
            
        public static string[] splitOnLastIndexOf( string s, char ch ) 
        {
            return s == null ? new string[] { s } : splitOnIndex( s, s.LastIndexOf( ch ) );
        }

        /// <summary>
        /// A null string or out-of-range index yields a one-element array holding s, e.g. ("a=b",
        /// 1) gives ["a","b"].
        /// </summary>
        public static string[] splitOnIndex( string s, int i )
        {
            return s == null || i < 0 || i >= s.Length ? new string[] { s } : new string[] { s.Substring( 0, i ), s.Substring( i + 1 ) };
        }
    }
}
