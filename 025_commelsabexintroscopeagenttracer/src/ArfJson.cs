using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace com.melsabex.introscope.agent.tracer.arf
{
    /// <summary>
    /// JSON pieces of the ARF line protocol: encodes one "key":value member of a message and
    /// decodes the members of a command the collector sends.
    /// </summary>
    public sealed class ArfJson
    {
        private ArfJson()
        {
        }

        /// <summary>
        /// A string member, quoted and escaped; a null value is written as JSON null.
        /// </summary>
        public static string encode(string key, string value)
        {
            return JsonConvert.ToString(key) + ":" + (value == null ? "null" : JsonConvert.ToString(value));
        }

        /// <summary>
        /// A long member, written as a JSON number.
        /// </summary>
        public static string encode(string key, long value)
        {
            return JsonConvert.ToString(key) + ":" + JsonConvert.ToString(value);
        }

        /// <summary>
        /// A double member, written as a JSON number in the invariant culture.
        /// </summary>
        public static string encode(string key, double value)
        {
            return JsonConvert.ToString(key) + ":" + JsonConvert.ToString(value);
        }

        /// <summary>
        /// The member as text, or null when the message has no such member or it is null.
        /// </summary>
        public static string decode(JObject json, string key)
        {
            JToken token = json[key];
            if (token == null || token.Type == JTokenType.Null)
            {
                return null;
            }
            return (string) token;
        }

        /// <summary>
        /// The member as a long, or 0 when the message has no such member.
        /// </summary>
        public static long decodeLong(JObject json, string key)
        {
            JToken token = json[key];
            if (token == null || token.Type == JTokenType.Null)
            {
                return 0;
            }
            return (long) token;
        }

        /// <summary>
        /// An object member as a map (nested objects as nested maps, numbers as long or double,
        /// anything else as text), or null when the message has no such object.
        /// </summary>
        public static Dictionary<string, object> decodeMap(JObject json, string key)
        {
            JObject map = json[key] as JObject;
            if (map == null)
            {
                return null;
            }
            return toMap(map);
        }

        private static Dictionary<string, object> toMap(JObject json)
        {
            Dictionary<string, object> map = new Dictionary<string, object>();
            foreach (JProperty property in json.Properties())
            {
                JToken value = property.Value;
                switch (value.Type)
                {
                    case JTokenType.Object:
                        map[property.Name] = toMap((JObject) value);
                        break;
                    case JTokenType.Integer:
                        map[property.Name] = (long) value;
                        break;
                    case JTokenType.Float:
                        map[property.Name] = (double) value;
                        break;
                    case JTokenType.Null:
                        map[property.Name] = null;
                        break;
                    case JTokenType.String:
                        map[property.Name] = (string) value;
                        break;
                    default:
                        map[property.Name] = value.ToString(Formatting.None);
                        break;
                }
            }
            return map;
        }
    }
}
