/*
 * Builds JSON text in one StringBuilder through chained calls. Before any key or bare value is
 * written, JsonEncodeDelimiter inspects the last character already written. It adds a comma unless
 * that character is an opening bracket, a colon or a comma. JsonObject and JsonArray only open
 * containers, and nothing here closes them except Append or JsonEnd. JsonEnd scans the text, skips
 * string contents, and appends closers for every still-open bracket, after which ToString returns
 * the result.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace com.melsabex.util {
    // JSON Encoder that knows the structure of JSON.
    public class JsonUtil {
        /// <summary>
        /// Appends raw text with no comma handling. Appending '}' or ']' closes a container, and a
        /// later key then gets a comma because the last character is a closer.
        /// </summary>
        public JsonUtil Append(char c)
        {
            this.sb.Append(c);
            return this;
        }

        public override string ToString()
        {
            return this.sb.ToString();
        }
        public JsonUtil Json(string key, string value) {
            JsonField(key);
            Json(value);
            return this;
        }
        public JsonUtil Json(string key, double value)
        {
            JsonField(key);
            // The invariant culture always uses '.' as the decimal point, so 1.5 prints as 1.5 in
            // any locale.
            sb.Append(value.ToString(CultureInfo.InvariantCulture));
            return this;
        }
        public JsonUtil Json(string key, int value)
        {
            JsonField(key);
            sb.Append(value);
            return this;
        }
        public JsonUtil Json(string key, bool value)
        {
            JsonField(key);
            sb.Append(value ? "true" : "false");
            return this;
        }
        public JsonUtil Json(string value)
        {
            // A bare string can be an array element, which is why it also goes through the comma
            // check.
            JsonEncodeDelimiter();
            sb.Append("\"");
            foreach (char c in value)
            {

                switch (c)
                {
                    case '\"':
                        sb.Append("\\\"");
                        break;
                    // Backslash falls through to the '/' case, so both are written as a backslash
                    // plus the character, e.g. a/b becomes a\/b.
                    case '\\':

                    case '/':
                        sb.Append('\\');
                        sb.Append(c);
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

        public JsonUtil JsonObject(string key) {
            JsonField(key);
            sb.Append('{');
            return this;
        }
        public JsonUtil JsonObject()
        {
            JsonEncodeDelimiter();
            this.sb.Append('{');
            return this;
        }
        public JsonUtil JsonArray(string key)
        {
            JsonField(key);
            sb.Append('[');
            return this;
        }
        StringBuilder sb = new StringBuilder();
        /// <summary>
        /// The key is copied without escaping and followed by a colon, so the value written next
        /// sees ':' and gets no comma.
        /// </summary>
        public void JsonField(string key) {
            JsonEncodeDelimiter();
            sb.Append("\"");
            sb.Append(key);
            sb.Append("\":");
        }

        private void JsonEncodeDelimiter()
        {
            if (sb.Length > 0)
            {
                // Only the last character matters. After {"a":1 it is '1', so a comma is added,
                // while after { or [ nothing is added.
                char c = sb.ToString()[sb.Length - 1];
                switch (c)
                {
                    case '[':
                    case '{':
                    case ':':
                    case ',':
                        break;
                    default:
                        sb.Append(',');
                        break;
                }
            }
        }

        /// <summary>
        /// Closes every open container in nesting order. For example, {"a":[1,"]" opens { and [,
        /// and the ] inside quotes is ignored. The stack becomes } then ], so ]} is appended.
        /// </summary>
        public void JsonEnd() {
            List<char> list = new List<char>();
            bool inString = false;
            bool escaped = false;
            foreach (char c in sb.ToString()) {
                if (inString) {
                    // An escaped character is skipped, so \" inside a string does not end the
                    // string.
                    if (escaped) escaped = false;
                    else if (c == '\\') escaped = true;
                    else if (c == '"') inString = false;
                    continue;
                }
                if (c == '"') { inString = true; continue; }
                if (c == '{') list.Add('}');
                if (c == '[') list.Add(']');
                // A closer already written, for example through Append, removes its opener's
                // pending entry so it is not closed twice.
                if (c == '}') list.RemoveAt(list.Count - 1);
                if (c == ']') list.RemoveAt(list.Count - 1);
            }
            char[] c2 = list.ToArray();
            // Closers are appended in reverse, so the innermost container is closed first.
            for (int i = list.Count - 1; i >= 0; i--) {
                sb.Append(c2[i]);
            }
        }
    }
}
