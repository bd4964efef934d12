using System;
using System.Text;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.util.properties
{
	/// <summary>
	/// A listing of attribute name to value pairs, as the tracer parameters of a probe directive.
	/// Attribute names ignore case: they are kept in lower case. The listing is saved as one line
	/// of <code>name=value</code> pairs joined by '&amp;', and loaded back from it. A tracer
	/// encoding splits its tokens on commas, so ',' is written escaped, as are '&amp;', '=' and
	/// '%' (as %XX), and the saved text never holds a comma.
	/// </summary>
	public class AttributeListing
	{
		private const char kPairSeparator = '&';
		private const char kValueSeparator = '=';
		private const char kEscape = '%';
		private const string kEscapedCharacters = "%&=,";

		private ArrayListGlue fKeys = new ArrayListGlue();
		private HashMapGlue fValues = new HashMapGlue();

		public AttributeListing()
		{
		}

		/// <summary>Creates the listing from text written by <see cref="save"/>.</summary>
		public AttributeListing(string savedListing) : this()
		{
			load(savedListing);
		}

		/// <summary>
		/// Sets the value of an attribute; a later value replaces the earlier one and keeps its
		/// place in the listing.
		/// </summary>
		public virtual void put(string attribute, string value)
		{
			string key = normalize(attribute);
			if (!fValues.containsKey(key))
			{
				fKeys.add(key);
			}
			fValues.put(key, value);
		}

		/// <returns>the value of the attribute, or null when it is not in the listing</returns>
		public virtual string get_Renamed(string attribute)
		{
			return (string) fValues.getValue(normalize(attribute));
		}

		/// <returns>an iterator over the attribute names (lower case), in the order first put</returns>
		public virtual IteratorGlue getKeys()
		{
			return new ArrayListGlue(fKeys).iterator();
		}

		/// <summary>
		/// Adds the pairs of a saved listing. Null or empty text adds nothing; a pair without '='
		/// is an attribute with an empty value.
		/// </summary>
		public virtual void load(string savedListing)
		{
			if (savedListing == null || savedListing.Length == 0)
			{
				return;
			}
			string[] pairs = savedListing.Split(kPairSeparator);
			for (int i = 0; i < pairs.Length; i++)
			{
				string pair = pairs[i];
				if (pair.Length == 0)
				{
					continue;
				}
				int equals = pair.IndexOf(kValueSeparator);
				if (equals < 0)
				{
					put(unescape(pair), "");
				}
				else
				{
					put(unescape(pair.Substring(0, equals)), unescape(pair.Substring(equals + 1)));
				}
			}
		}

		/// <returns>the listing as text that <see cref="load"/> reads back</returns>
		public virtual string save()
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < fKeys.size(); i++)
			{
				string key = (string) fKeys.getValue(i);
				if (i > 0)
				{
					sb.Append(kPairSeparator);
				}
				escape(sb, key);
				sb.Append(kValueSeparator);
				escape(sb, (string) fValues.getValue(key));
			}
			return sb.ToString();
		}

		public override string ToString()
		{
			return save();
		}

		private static string normalize(string attribute)
		{
			return attribute == null ? null : attribute.ToLowerInvariant();
		}

		private static void escape(StringBuilder sb, string s)
		{
			if (s == null)
			{
				return;
			}
			foreach (char c in s)
			{
				if (kEscapedCharacters.IndexOf(c) >= 0)
				{
					sb.Append(kEscape).Append(((int) c).ToString("X2"));
				}
				else
				{
					sb.Append(c);
				}
			}
		}

		private static string unescape(string s)
		{
			if (s.IndexOf(kEscape) < 0)
			{
				return s;
			}
			StringBuilder sb = new StringBuilder(s.Length);
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (c == kEscape && i + 2 < s.Length)
				{
					sb.Append((char) Convert.ToInt32(s.Substring(i + 1, 2), 16));
					i += 2;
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
