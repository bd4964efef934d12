/*
 * Handles metric name patterns with numbered placeholders such as {0}. parseMetricPattern splits a
 * pattern into literal strings and integer indices. resolveMetric rebuilds a concrete name from
 * those tokens and variable values. convertPatternToRegex turns the same tokens into a regular
 * expression that captures each placeholder.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
namespace com.melsabex.introscope.agent.metric.calculator
{
	/// <summary>
	/// Substitute for familiar patterns of MessageFormat.Format that is not completely compatible
	/// Parses the Metric Pattern received from .Net config into a Java familiar format, then rejoins
	/// for format argument replacement
	/// </summary>
	public class MetricPatternUtils
	{
		public MetricPatternUtils()
		{}

		/// <summary>
		/// Example: "A|{0}:B" gives ["A|", 0, ":B"]. A trailing literal is always added, even if
		/// empty. An unclosed brace returns null, and braces whose content is not an integer are
		/// dropped together with that content.
		/// </summary>
		public static object[] parseMetricPattern(string pattern)
		{
			if (pattern == null)
			{
				return null;
			}
			int start = 0;
			int argumentStart;
			List<object> patternParts = new List<object>();
			while ((argumentStart = pattern.IndexOf('{', start)) >= 0)
			{
				if (argumentStart > start)
				{
					patternParts.Add(pattern.Substring(start, argumentStart - start));
				}
				int argumentEnd = pattern.IndexOf('}', argumentStart + 1);
				if (argumentEnd < 0)
				{
					return null;
				}
				string arg = pattern.Substring(argumentStart + 1, argumentEnd - (argumentStart + 1));
				try
				{
					int temp2;
					if (Int32.TryParse(arg, out temp2))
					{
						patternParts.Add(temp2);
					}
				}
				catch (Exception)
				{
					return null;
				}
				start = argumentEnd + 1;
			}
			patternParts.Add(pattern.Substring(start));
			return patternParts.ToArray();
		}
		
		public static string resolveMetric(object[] tokens, string[] vars)
		{
			if (tokens == null)
			{
				return null;
			}
			StringBuilder outputMetric = new StringBuilder();
			for (int i = 0; i < tokens.Length; i++)
			{
				object o = tokens[i];
				if (o is string)
				{
					outputMetric.Append((string)o);
				}
				else if (o is int)
				{
					// The index selects from vars; an index past its end throws
					// IndexOutOfRangeException.
					outputMetric.Append(vars[(int)o]);
				}
			}
			return outputMetric.ToString();
		}
		

		public static string convertPatternToRegex(string pattern)
		{
			if (pattern == null)
			{
				return null;
			}
			object[] parts = parseMetricPattern(pattern);
			if (parts == null)
			{
				return null;
			}
			StringBuilder regex = new StringBuilder();
			for (int i=0; i<parts.Length; i++)
			{
				object o = parts[i];
				if (o is string)
				{
					regex.Append(Regex.Escape((string)o));
				}
				else if (o is int)
				{
					// Each placeholder matches one or more characters other than ':' and '|', so
					// it captures a single name segment. Capture groups are numbered by position,
					// not by the placeholder's index. Example: "A|{0}:B" becomes A\|([^:\|]+):B.
					regex.Append("([^:\\|]+)");
				}
			}
			return regex.ToString();
		}
	}
}
