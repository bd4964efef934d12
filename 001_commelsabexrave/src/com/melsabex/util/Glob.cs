using System;
using com.melsabex.dotnetglue.java.util.regex;
using com.melsabex.util;

//
// A glob is a simple string pattern with * wildcards (characters which match any number of characters)
//
namespace com.melsabex.util
{
	/// <summary>
	/// Segments are matched in order from left to right, each being found after the end of the
	/// previous one.
	/// </summary>
	public class Glob
	{
		public Glob(System.String pattern)
		{
			this.pattern = pattern;
			globs = StringUtils.parseAndTrimList(pattern, "*", true);
		}
		
		//
		// Return true if input string matches glob pattern
		//
		public virtual bool matches(System.String input)
		{
			int atPos = 0;
			for (int i = 0; i < globs.Length; i++)
			{
				// The check for empty segments comes before the bounds check, so a trailing "*"
				// does not fail when the input is used up.
				if (globs[i].Length == 0)
				{
					continue;
				}
				// Ignore empty glob segments which happen when the 
				// string starts or ends with a star
				if (atPos >= input.Length)
				{
					return false;
				}
				
				int pos = input.IndexOf(globs[i], atPos);
				if (pos == - 1)
				{
					return false;
				}
				atPos = pos + globs[i].Length;
			}
			
			// If the last glob segment is empty, it means there is a trailing asterisk,
			// which means that the end doesn't matter. Otherwise it must be present.
			// A pattern without asterisk is one segment, which must be the whole input.
			return (globs.Length > 1 || input.Length == globs[0].Length) && input.StartsWith(globs[0]) && input.EndsWith(globs[globs.Length - 1]);
		}
		
		public virtual System.String getPattern()
		{
			return pattern;
		}
		
		public override System.String ToString()
		{
			return pattern;
		}
		
		public  override int GetHashCode()
		{
			return pattern.GetHashCode();
		}
		
		/// <summary>
		/// Equality and the hash both use the raw pattern text, so "a**b" and "a*b" are not equal.
		/// </summary>
		public  override bool Equals(System.Object o)
		{
			if (!(o is Glob))
			{
				return false;
			}
			Glob other = (Glob) o;
			return (pattern.Equals(other.pattern));
		}
		
		[STAThread]
		public static void  Main(System.String[] args)
		{
			if (args.Length != 2)
			{
				System.Console.Out.WriteLine("Usage: pattern input");
				return ;
			}
			Glob glob = new Glob(args[0]);
			System.Console.Out.WriteLine((glob.matches(args[1]))?"Matches":"Does not match");
		}
		
		private System.String pattern;
		private System.String[] globs;
	}
}
