using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace com.melsabex.util
{
    /// <summary>
    /// Helper class that builds JSON strings
    /// </summary>
    public class JsonUtil
    {
        /// <summary>
        /// Single buffer for the whole document; the delimiter and JsonEnd logic inspect its
        /// contents, so text must only be added through these methods.
        /// </summary>
        private StringBuilder sb = new StringBuilder();

        public JsonUtil Append(char c)
        {
            sb.Append(c);
            return this;
        }

        public override String ToString()
        {
            return sb.ToString();
        }

        /// <summary>
        /// Appends a JSON name value pair to current json string buffer, adding a comma if needed.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns>JsonUtil instance</returns>
        public JsonUtil Json(string key, string value)
        {
            JsonField(key);
            Json(value);
            return this;
        }

        /// <summary>
        /// Appends a JSON name value pair to current json string buffer, adding a comma if needed.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns>JsonUtil instance</returns>
        public JsonUtil Json(string key, double value)
        {
            JsonField(key);
            // Appended with the invariant culture, so the decimal separator is always a dot.
            sb.Append(value.ToString(CultureInfo.InvariantCulture));
            return this;
        }

        /// <summary>
        /// Appends a JSON name value pair to current json string buffer, adding a comma if needed.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns>JsonUtil instance</returns>
        public JsonUtil Json(string key, int value)
        {
            JsonField(key);
            sb.Append(value);
            return this;
        }

        /// <summary>
        /// Appends a JSON name value pair to current json string buffer, adding a comma if needed.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns>JsonUtil instance</returns>
        public JsonUtil Json(string key, bool value)
        {
            JsonField(key);
            // Written as lowercase JSON literals.
            sb.Append(value ? "true" : "false");
            return this;
        }

        /// <summary>
        /// Throws if value is null because the foreach dereferences it.
        /// </summary>
        public JsonUtil Json(string value)
        {
            JsonEncodeDelimiter();
            sb.Append("\"");
            foreach (char c in value)
            {
                switch (c)
                {
                    case '"': case '\\': case '/':
                        sb.Append('\\'); sb.Append(c);
                        break;
                    case '\b':
                        sb.Append("\\b");
                        break;
                    case '\t':
                        sb.Append("\\t");
                        break;
                    case '\n':
                        sb.Append("\\n");
                        break;
                    case '\f':
                        sb.Append("\\f");
                        break;
                    case '\r':
                        sb.Append("\\r");
                        break;
                    default:
                        if (c < ' ')
                        {
                            sb.Append("\\u00");
                            sb.Append(((uint)c).ToString("X2"));
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }

            sb.Append("\"");
            return this;
        }

        /// <summary>
        /// Appends a JSON name and separator to current json string buffer, adding a comma if needed.
        /// </summary>
        /// <param name="key"></param>
        /// <returns>JsonUtil instance</returns>
        public JsonUtil JsonObject(string key)
        {
            JsonField(key);
            sb.Append('{');
            return this;
        }

        /// <summary>
        /// Appends a { to the json string buffer, adding a comma if needed.
        /// </summary>
        /// <returns>JsonUtil instance</returns>
        public JsonUtil JsonObject()
        {
            JsonEncodeDelimiter();
            sb.Append('{');
            return this;
        }

        /// <summary>
        /// Appends a [ to the current json string buffer, adding a comma if needed
        /// </summary>
        /// <param name="key"></param>
        /// <returns>JsonUtil instance</returns>
        public JsonUtil JsonArray(string key)
        {
            JsonField(key);
            sb.Append('[');
            return this;
        }

        /// <summary>
        /// Appends a JSON field (string key) to the current JSON string buffer, adding a comma if needed.
        /// </summary>
        /// <param name="key"></param>
        public void JsonField(string key)
        {
            JsonEncodeDelimiter();
            sb.Append("\"");
            // Key is written without escaping, so keys must not contain quotes or backslashes.
            sb.Append(key);
            sb.Append("\":");
        }
        /// <summary>
        /// Appends a json (,) delimiter to current json string if needed
        /// </summary>
        private void JsonEncodeDelimiter()
        {
            int l = sb.Length;
            if (l > 0)
            {
                // Decides on the last character written, e.g. after "{" or ":" no comma is added,
                // but after a closing quote or digit one is.
                switch (sb.ToString()[l - 1])
                {
                    case ':': case ',': case '[': case '{':
                        break;
                    default:
                        sb.Append(',');
                        break;
                }
            }
        }
        /// <summary>
        ///  Correctly closes any open tags in the JSON string, adding }'s and ]'s after the
        ///  completed content.
        /// </summary>
        public void JsonEnd()
        {
            // Scans the raw text, skipping braces or brackets inside quoted strings.
            List<char> braces = new List<char>();
            bool inStr = false, esc = false;
            foreach (char c in sb.ToString())
            {
                if (esc) { esc = false; continue; }
                if (c == '\\') { esc = true; continue; }
                if (c == '"') { inStr = !inStr; continue; }
                if (inStr) continue;
                if (c == '{')
                    braces.Add('}');
                if (c == '[')
                    braces.Add(']');
                if (c == '}')
                    braces.RemoveAt(braces.Count - 1);
                if (c == ']')
                    braces.RemoveAt(braces.Count - 1);
            }
            char[] brs = braces.ToArray();
            // Closers are appended innermost first, e.g. "{\"a\":[" gets "]}".
            for (int i = braces.Count - 1; i >= 0; i--)
            {
                sb.Append(brs[i]);
            }
        }
    }
}
