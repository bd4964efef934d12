using System;
using System.Text.RegularExpressions;

namespace com.melsabex.dotnetglue.java.util.regex
{
    /// <summary>
    /// Holds one candidate string and checks it against its parent pattern's Regex.
    /// </summary>
    public class MatcherGlue
    {
        private readonly PatternGlue fParent;
        private string fCandidate;

        public MatcherGlue(PatternGlue parent, string candidate)
        {
            fParent = parent;
            fCandidate = candidate;

        }

        /// <summary>
        /// IsMatch succeeds when the pattern is found anywhere in the candidate, so matches() and
        /// find() give the same answer here.
        /// </summary>
        public bool matches()
        {
            return fParent.getRegex().IsMatch(fCandidate);
        }

        public MatcherGlue reset(string newCandidate)
        {
            // Returns this so calls can be chained.
            fCandidate = newCandidate;
            return this;
        }

        public string replaceAll(string replacement)
        {
            return fParent.getRegex().Replace(fCandidate, replacement);
        }

        public string replaceFirst(string replacement)
        {
            // The final argument limits replacement to the first match.
            return fParent.getRegex().Replace(fCandidate, replacement, 1);
        }

        /// <summary>
        /// See http://java.sun.com/j2se/1.4.2/docs/api/java/util/regex/Matcher.html#find()
        /// </summary>
        public bool find()
        {
            return fParent.getRegex().IsMatch(fCandidate);
        }
    }

    public class PatternGlue
    {
        /// <summary>
        /// Only a flag exactly equal to CASE_INSENSITIVE changes matching; LITERAL and combined
        /// values compile the pattern as a plain regex.
        /// </summary>
        public static readonly int CASE_INSENSITIVE = 2;
        public static readonly int LITERAL = 16;
        private readonly string fPattern;
        private readonly Regex fRegex;

        public PatternGlue(string pattern)
        {
            try
            {
                fPattern = pattern;
                // An invalid pattern raises ArgumentException, which is rethrown as
                // PatternSyntaxExceptionGlue, keeping only its message.
                fRegex = new Regex(pattern);
            }
            catch (ArgumentException problem)
            {
                throw new PatternSyntaxExceptionGlue(problem.Message);
            }
        }

        public PatternGlue(string pattern, int flag)
        {
            try
            {
                // The flag is compared by equality, not by bit test, so CASE_INSENSITIVE combined
                // with another flag is ignored.
                if (flag == CASE_INSENSITIVE)
                {
                    fPattern = pattern;
                    fRegex = new Regex(pattern,
                        RegexOptions.IgnoreCase);
                }
                else
                {
                    fPattern = pattern;
                    fRegex = new Regex(pattern);
                }
            }
            catch (ArgumentException problem)
            {
                throw new PatternSyntaxExceptionGlue(problem.Message);
            }

        }

        public Regex getRegex()
        {
            return fRegex;
        }

        public static PatternGlue compile(string pattern)
        {
            return new PatternGlue(pattern);
        }

        public static PatternGlue compile(string pattern, int flag)
        {
            return new PatternGlue(pattern, flag);
        }

        public MatcherGlue matcher(string candidate)
        {
            return new MatcherGlue(this, candidate);
        }
    }

    public class PatternSyntaxExceptionGlue : Exception
    {

        public PatternSyntaxExceptionGlue(string message)
            : base(message)
        { }

    }
}
