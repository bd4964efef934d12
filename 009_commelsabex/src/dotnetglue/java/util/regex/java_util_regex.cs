/*
 * PatternGlue turns a pattern string and optional bit flags into a .NET Regex, reporting bad
 * syntax as PatternSyntaxExceptionGlue, and hands out MatcherGlue objects bound to that Regex and
 * one candidate string. A MatcherGlue remembers its last Match, so repeated find() calls walk
 * through successive occurrences. reset swaps the candidate and clears that memory, while
 * matches() and the replace methods always work on the whole candidate without reading or changing
 * it.
 */
using System;
using System.Text.RegularExpressions;

namespace com.melsabex.dotnetglue.java.util.regex
{
    public class MatcherGlue
    {
        private readonly PatternGlue fParent;
        private string fCandidate;
        private Match fLastMatch;

        public MatcherGlue(PatternGlue parent, string candidate)
        {
            fParent = parent;
            fCandidate = candidate;

        }

        /// <summary>
        /// matches() succeeds only when the pattern matches the whole candidate; find() looks for
        /// the next occurrence anywhere in it.
        /// </summary>
        public bool matches()
        {
            Regex regex = fParent.getRegex();
            // The non-capturing group keeps an alternation anchored as a whole: "a|b" becomes
            // "\A(?:a|b)\z", so "ab" fails instead of matching "a" at the start. Reusing
            // regex.Options keeps IgnoreCase, and ToString gives the escaped text for LITERAL
            // patterns.
            return Regex.IsMatch(fCandidate, "\\A(?:" + regex.ToString() + ")\\z", regex.Options);
        }

        public MatcherGlue reset(string newCandidate)
        {
            fCandidate = newCandidate;
            // Clearing the last match makes the next find() start again from the beginning of the
            // new candidate.
            fLastMatch = null;
            return this;
        }

        public string replaceAll(string replacement)
        {
            return fParent.getRegex().Replace(fCandidate, replacement);
        }

        public string replaceFirst(string replacement)
        {
            // The count of 1 replaces only the leftmost occurrence, regardless of where find() has
            // reached.
            return fParent.getRegex().Replace(fCandidate, replacement, 1);
        }

        /// <summary>
        /// See http://java.sun.com/j2se/1.4.2/docs/api/java/util/regex/Matcher.html#find()
        /// </summary>
        public bool find()
        {
            // The first call searches from the start of the candidate, and each later call resumes
            // after the previous match.
            fLastMatch = fLastMatch == null ? fParent.getRegex().Match(fCandidate) : fLastMatch.NextMatch();
            return fLastMatch.Success;
        }
    }

    public class PatternGlue
    {
        /// <summary>
        /// CASE_INSENSITIVE and LITERAL are tested as bits, so they may be combined; LITERAL
        /// matches the pattern text as plain characters.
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
                fRegex = new Regex(pattern);
            }
            catch (ArgumentException problem)
            {
                // Only the message is kept; the original ArgumentException is not attached.
                throw new PatternSyntaxExceptionGlue(problem.Message);
            }
        }

        public PatternGlue(string pattern, int flag)
        {
            try
            {
                // The flag is tested bit by bit, so CASE_INSENSITIVE and LITERAL may be combined.
                if ((flag & CASE_INSENSITIVE) != 0)
                {
                    fPattern = pattern;
                    // With LITERAL, Regex.Escape turns "a.b" into "a\.b", so the dot matches only
                    // a dot. Flag bits other than these two are ignored.
                    fRegex = new Regex((flag & LITERAL) != 0 ? Regex.Escape(pattern) : pattern,
                        RegexOptions.IgnoreCase);
                }
                else
                {
                    fPattern = pattern;
                    fRegex = new Regex((flag & LITERAL) != 0 ? Regex.Escape(pattern) : pattern);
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
