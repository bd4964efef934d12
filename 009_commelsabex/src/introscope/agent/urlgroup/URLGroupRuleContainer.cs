using System;
using System.Text;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.properties;

namespace com.melsabex.introscope.agent.urlgroup
{
	/// <summary>
	/// The URL groups of one property prefix, in the order of <code>&lt;prefix&gt;.keys</code>.
	/// Group <code>k</code> is read from <code>&lt;prefix&gt;.group.k.pathprefix</code> (comma
	/// separated path prefixes; <code>*</code> matches every path, a trailing <code>*</code> is
	/// ignored) and <code>&lt;prefix&gt;.group.k.format</code> (the group's name; it may hold the
	/// tokens <code>{protocol}</code>, <code>{host}</code>, <code>{port}</code>, <code>{path}</code>
	/// and <code>{path_delimited:d:start:count}</code>, the <code>count</code> path segments split
	/// by <code>d</code> from segment <code>start</code>; a missing format names the group by its
	/// key). The first group with a matching prefix names the URL.
	/// </summary>
	public class URLGroupRuleContainer
	{
		public const string kKeysSuffix = ".keys";
		public const string kGroupInfix = ".group.";
		public const string kPathPrefixSuffix = ".pathprefix";
		public const string kFormatSuffix = ".format";
		public const string kMatchAll = "*";

		/// <summary>
		/// The name of the URLs that no group matches.
		/// </summary>
		public const string kDefaultGroupName = "Default";

		/// <summary>
		/// The parameter that holds the query of the URL, without its '?'.
		/// </summary>
		public const string kURLQueryParameter = "URL Query";

		private const string kPathDelimitedToken = "path_delimited:";

		private readonly URLGroupRule[] fRules;

		public URLGroupRuleContainer(IndexedProperties properties, string prefix)
		{
			string[] keys = properties.safeGetSeparatedProperty(prefix + kKeysSuffix, ",");
			ArrayListGlue rules = new ArrayListGlue();
			for (int i = 0; i < keys.Length; i++)
			{
				string groupPrefix = prefix + kGroupInfix + keys[i];
				string[] pathPrefixes = properties.safeGetSeparatedProperty(groupPrefix + kPathPrefixSuffix, ",");
				if (pathPrefixes.Length == 0)
				{
					// A group without prefixes can match nothing.
					continue;
				}
				string format = properties.getTrimmedProperty(groupPrefix + kFormatSuffix);
				if (format == null || format.Length == 0)
				{
					format = keys[i];
				}
				rules.add(new URLGroupRule(pathPrefixes, format));
			}
			fRules = new URLGroupRule[rules.size()];
			for (int i = 0; i < fRules.Length; i++)
			{
				fRules[i] = (URLGroupRule) rules.getValue(i);
			}
		}

		public virtual int getRuleCount()
		{
			return fRules.Length;
		}

		/// <summary>
		/// The name of the first group that matches the path, or kDefaultGroupName. With
		/// matchQuery the prefixes are matched against the path followed by '?' and the
		/// "URL Query" parameter, when there is one.
		/// </summary>
		public virtual string getGroupName(string protocol, string host, int port, string path, MapGlue parameters, bool matchQuery)
		{
			if (path == null)
			{
				path = "";
			}
			string matched = path;
			if (matchQuery && parameters != null)
			{
				object query = parameters.getValue(kURLQueryParameter);
				if (query != null && query.ToString().Length > 0)
				{
					matched = path + "?" + query;
				}
			}
			for (int i = 0; i < fRules.Length; i++)
			{
				if (fRules[i].matches(matched))
				{
					return fRules[i].format(protocol, host, port, path);
				}
			}
			return kDefaultGroupName;
		}

		/// <summary>
		/// One group: its path prefixes and its name format.
		/// </summary>
		internal class URLGroupRule
		{
			private readonly string[] fPathPrefixes;
			private readonly string fFormat;

			internal URLGroupRule(string[] pathPrefixes, string format)
			{
				fPathPrefixes = new string[pathPrefixes.Length];
				for (int i = 0; i < pathPrefixes.Length; i++)
				{
					string prefix = pathPrefixes[i];
					fPathPrefixes[i] = (prefix.Length > 1 && prefix.EndsWith(kMatchAll)) ? prefix.Substring(0, prefix.Length - 1) : prefix;
				}
				fFormat = format;
			}

			internal virtual bool matches(string path)
			{
				for (int i = 0; i < fPathPrefixes.Length; i++)
				{
					if (fPathPrefixes[i].Equals(kMatchAll) || path.StartsWith(fPathPrefixes[i], StringComparison.Ordinal))
					{
						return true;
					}
				}
				return false;
			}

			/// <summary>
			/// The format with its tokens filled in; an unknown token is kept as written.
			/// </summary>
			internal virtual string format(string protocol, string host, int port, string path)
			{
				if (fFormat.IndexOf('{') < 0)
				{
					return fFormat;
				}
				StringBuilder result = new StringBuilder();
				int position = 0;
				while (position < fFormat.Length)
				{
					int open = fFormat.IndexOf('{', position);
					int close = open < 0 ? -1 : fFormat.IndexOf('}', open);
					if (close < 0)
					{
						result.Append(fFormat, position, fFormat.Length - position);
						break;
					}
					result.Append(fFormat, position, open - position);
					string token = fFormat.Substring(open + 1, close - open - 1);
					string value = tokenValue(token, protocol, host, port, path);
					result.Append(value ?? fFormat.Substring(open, close - open + 1));
					position = close + 1;
				}
				return result.ToString();
			}

			private static string tokenValue(string token, string protocol, string host, int port, string path)
			{
				switch (token)
				{
					case "protocol":
						return protocol;
					case "host":
						return host;
					case "port":
						return port.ToString();
					case "path":
						return path;
				}
				if (token.StartsWith(kPathDelimitedToken, StringComparison.Ordinal))
				{
					// "d:start:count"; the delimiter is one character
					string[] spec = token.Substring(kPathDelimitedToken.Length).Split(':');
					int start;
					int count;
					if (spec.Length == 3 && spec[0].Length == 1 && int.TryParse(spec[1], out start) && int.TryParse(spec[2], out count) && start >= 0 && count >= 0)
					{
						return pathSegments(path, spec[0][0], start, count);
					}
				}
				return null;
			}

			/// <summary>
			/// Segments start .. start+count-1 of the path (empty segments do not count), each led
			/// by the delimiter: "/a/b/c/d" with '/', 0, 2 gives "/a/b".
			/// </summary>
			private static string pathSegments(string path, char delimiter, int start, int count)
			{
				string[] segments = path.Split(new char[] { delimiter }, StringSplitOptions.RemoveEmptyEntries);
				StringBuilder result = new StringBuilder();
				for (int i = start; i < segments.Length && i < start + count; i++)
				{
					result.Append(delimiter).Append(segments[i]);
				}
				return result.ToString();
			}
		}
	}
}
