/*
 * Represents one ARF protocol message as a flat set of properties and converts it to and from JSON
 * text. Incoming collector commands are parsed with Json.NET, and only op, cmd, fn, fnid, prms and
 * mod are read from them. Outgoing messages are built by hand in a StringBuilder through
 * overloaded Encode methods, chosen by the static type of each value. Each Encode call adds a
 * comma through EncodeSeparator unless the text so far ends with an opening brace or a comma, and
 * null values and zero longs are left out, so a message carries only the fields that were set.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Text;

using com.melsabex.dotnetglue;
using com.melsabex.introscope.agent.tracer.arf;
using com.melsabex.introscope.agent.trace.facade;
using com.melsabex.introscope.agent.trace.common;

namespace com.melsabex.introscope.agent.tracer.arf {

    public class ArfMessage : ITraceMessage {
        /// <summary>
        /// Only Op is set here, so every other string stays null and every long stays 0, and
        /// WriteMessage leaves them out.
        /// </summary>
        public ArfMessage(string op) {
            Op = op;
        }

        /// <summary>
        /// Metric messages carry the binding name, the attribute type and the value; WriteMessage
        /// writes mid, mtype and val only because MetricId is non-null, and then adds the numeric
        /// process id.
        /// </summary>
        public static ArfMessage CreateMetric(string name, int type, object value)
        {
            ArfMessage message = new ArfMessage(kOpMetric);
            message.MetricId = name;
            message.MetricType = type;
            message.Val = value;
            return message;
        }

        // Standard ARF fields
        public const string kOp = "op";
        public const string kCmd = "cmd";
        public const string kFn = "fn";
        public const string kFnid = "fnid";
        public const string kPrms = "prms";
        public const string kMod = "mod";
        public const string kExc = "exc";
        public const string kClass = "class";
        public const string kMsg = "msg";

        public const string kTs = "ts";
        public const string kSeq = "seq";
        public const string kCseq = "cseq";
        public const string kTid = "tid";

        public const string kPgm = "pgm";
        public const string kProbe = "probe";
        public const string kPid = "pid";
        public const string kInstId = "instid";

        /// <summary>
        /// These keys are written only for messages whose MetricId is set.
        /// </summary>
        public const string kMId = "mid";
        public const string kMType = "mtype";
        public const string kVal = "val";

        // OP codes
        public const string kOpCommandConn = "commandConn";
        public const string kOpDataConn = "dataConn";
        public const string kOpFunctionCall = "fnC";
        public const string kOpFunctionReturn = "fnR";
        public const string kOpConfig = "config";

        public const string kOpSpeak = "speak";
        public const string kOpArf = "arf";
        public const string kOpMetric = "m"; // Typed, named data value

        // commands
        public const string kCmdMap = "map";
        public const string kCmdVersion = "version";

        /// <summary>
        /// ArfClient compares this against kOpSpeak and kOpConfig to route incoming commands.
        /// </summary>
        public string Op { 
            get; set; }

        public string Fn { 
            get; set; }

        public long Ts { 
            get; set; }

        public long Seq { 
            get; set; }

        public long Cseq { 
            get; set; }

        public string Tid { 
            get; set; }

        public string Program { 
            get; set;  }

        public string Probe { 
            get; set; }

        public string Pid { 
            get; set; }

        public string InstId { 
            get; set; }

        public string MetricId { 
            get;  set; }

        public int MetricType { 
            get; set; }

        public object Val { 
            get; set; }

        //--- Config ---
        public string Cmd { get; set; }
        /// <summary>
        /// Decoded from fnid; ArfClient stores this value plus one in its function map. Because it
        /// is a long, output leaves it out when it is 0.
        /// </summary>
        public long FnId { get; set; }

        //--- GENERIC ---
        public Dictionary<string, object> Prms { get; set; }

        public Dictionary<string, object> Exc { get; set; }

        public string Mod { get; set; }


        /// <summary>
        /// Creates Prms on first use; setting a key that already exists replaces its value.
        /// </summary>
        public void SetParam(string key, object value)
        {
            if (Prms == null)
            {
                Prms = new Dictionary<string, object>();
            }
            Prms[key] = value;
        }

        /// <summary>
        /// When this is non-null, WriteMessage uses it instead of Prms as the source of the prms
        /// object.
        /// </summary>
        public IFrameworkFacade Facade { get; set; }

        public void SetFacade(IFrameworkFacade facade)
        {
            Facade = facade;
        }

        public static ArfMessage FromJson(string messageJson)
        {
            ArfMessage message = null;
            // Text that is not a JSON object makes JObject.Parse throw, and ArfClient catches and
            // logs that exception.
            JObject jsonObject = JObject.Parse(messageJson);
            if (jsonObject != null)
            {
                // Only these six fields are read, so the timing, metric and exception fields of an
                // incoming message are dropped.
                string op = ArfJson.decode(jsonObject, kOp);
                message = new ArfMessage(op);
                message.Cmd = ArfJson.decode(jsonObject, kCmd);
                message.Fn = ArfJson.decode(jsonObject, kFn);
                message.FnId = ArfJson.decodeLong(jsonObject, kFnid);
                message.Prms = ArfJson.decodeMap(jsonObject, kPrms);
                message.Mod = ArfJson.decode(jsonObject, kMod);
            }
            return message;
        }

        public string WriteMessage()
        {
            StringBuilder builder = new StringBuilder();
            // The leading brace means EncodeSeparator never sees an empty builder, and the first
            // field written gets no leading comma.
            builder.Append("{");

            // Fields are written in a fixed order: identity, then op and function, then timing,
            // then parameters, then the exception, then the metric fields.
            Encode(builder, kPgm, Program);
            Encode(builder, kProbe, Probe);
            Encode(builder, kPid, Pid);
            Encode(builder, kInstId, InstId);

            Encode(builder, kOp, Op);
            Encode(builder, kFn, Fn);
            // Long fields bind to the long overload, which skips 0, so FnId, Ts, Seq and Cseq
            // appear only when they are non-zero.
            Encode(builder, kFnid, FnId);

            Encode(builder, kTs, Ts);
            Encode(builder, kSeq, Seq);
            Encode(builder, kCseq, Cseq);
            Encode(builder, kTid, Tid);

            // The facade takes precedence over Prms, and only one of the two is ever written.
            if (Facade != null)
            {
                Encode(builder, kPrms, Facade);
            }
            else
            {
                Encode(builder, kPrms, Prms);
            }

            Encode(builder, kExc, Exc);

            if (MetricId != null)
            {
                Encode(builder, kMId, MetricId);
                // The type is cast to long so that it binds to the zero-skipping overload; a type
                // of 0 is left out.
                Encode(builder, kMType, (long)MetricType, 0);
                Encode(builder, kVal, Val);
                // The int pid converts to long and is written as a number. Metric messages from
                // CreateMetric leave the Pid string null, so the string pid above is skipped and
                // the key appears only once.
                Encode(builder, kPid, ArfClient.Instance.Pid, 0);
            }

            builder.Append("}");
            return builder.ToString();
        }

        private void Encode(StringBuilder sb, string key, string value, bool skipNull = true) {
            if (skipNull && value == null)
            {
                return;
            }
            EncodeSeparator(sb);
            sb.Append(ArfJson.encode(key, value));
        }


        /// <summary>
        /// Chooses the encoding by runtime type: booleans and strings are written as text, so true
        /// becomes "True", while doubles and longs use the numeric ArfJson overloads.
        /// </summary>
        private void Encode(StringBuilder sb, string key, object value, bool skipNull = true)
        {
            if (skipNull && value == null)
            {
                return;
            }
            EncodeSeparator(sb);

            if (value is Boolean)
            {
                sb.Append(ArfJson.encode(key, value.ToString()));
            }
            else if (value is Double)
            {
                sb.Append(ArfJson.encode(key, (Double)(value)));
            }
            else if (value is long)
            {
                sb.Append(ArfJson.encode(key, (long)(value)));
            }
            else if (value is string)
            {
                sb.Append(ArfJson.encode(key, value.ToString()));
            }
            else
            {
                // Any other type is only logged, and the separator added above is taken back.
                if (sb[sb.Length - 1] == ',')
                {
                    sb.Length--;
                }
                AgentShim.getAgent().IAgent_getModuleFeedback().error("Unable to encode type " + value.GetType().Name);
            }
        }

        /// <summary>
        /// Writes the key without escaping, then each entry: longs and strings through ArfJson,
        /// nested dictionaries recursively, and any other value as its ToString text or as null.
        /// </summary>
        private void Encode(StringBuilder sb, string key, Dictionary<string, object> value, bool skipNull = true)
        {
            if (skipNull && value == null)
            {
                return;
            }

            EncodeSeparator(sb);
            sb.Append('\"');
            sb.Append(key);
            sb.Append("\":");
            sb.Append('{');
            foreach (KeyValuePair<string, object>? kv in value)
            {
                if (kv != null)
                {
                    // The first entry follows the '{' and so gets no comma.
                    EncodeSeparator(sb);
                    if (kv.Value.Value is long)
                    {
                        sb.Append(ArfJson.encode(kv.Value.Key, (long)(kv.Value.Value)));
                    }
                    else if (kv.Value.Value is string)
                    {
                        sb.Append(ArfJson.encode(kv.Value.Key, kv.Value.Value.ToString()));
                    }
                    else if (kv.Value.Value is Dictionary<string, object>)
                    {
                        // The comma just added is still the last character, so the recursive
                        // call's own EncodeSeparator does not add a second one.
                        Encode(sb, kv.Value.Key, kv.Value.Value as Dictionary<string, object>, true); // nested
                    }
                    else
                    {
                        sb.Append(ArfJson.encode(kv.Value.Key, kv.Value.Value == null ? null : kv.Value.Value.ToString()));
                    }
                }
            }
            sb.Append('}');         
        }

        /// <summary>
        /// The value must be a FrameworkFacadeBase, whose Keys and indexer supply the entries;
        /// these are encoded by the same rules as a dictionary.
        /// </summary>
        private void Encode(StringBuilder sb, string key, IFrameworkFacade value, bool skipNull = true)
        {
            if (skipNull && value == null)
            {
                return;
            }

            EncodeSeparator(sb);
            sb.Append('\"');
            sb.Append(key);
            sb.Append("\":");
            sb.Append('{');
            FrameworkFacadeBase facade = value as FrameworkFacadeBase;
            foreach (string kvKey in facade.Keys)
            {
                object kvValue = facade[kvKey];
                EncodeSeparator(sb);
                if (kvValue is long)
                {
                    sb.Append(ArfJson.encode(kvKey, (long)kvValue));
                }
                else if (kvValue is string)
                {
                    sb.Append(ArfJson.encode(kvKey, kvValue.ToString()));
                }
                else if (kvValue is Dictionary<string, object>)
                {
                    Encode(sb, kvKey, kvValue as Dictionary<string, object>, true); // nested
                }
                else
                {
                    sb.Append(ArfJson.encode(kvKey, kvValue == null ? null : kvValue.ToString()));
                }
            }
            sb.Append('}');
        }


        /// <summary>
        /// Leaves the field out when it equals skipVal, which is 0 by default; a Ts of 0, for
        /// example, writes nothing.
        /// </summary>
        private void Encode(StringBuilder sb, string key, long value, long skipVal = 0)
        {
            if (skipVal == value)
            {
                return;
            }
            EncodeSeparator(sb);
            sb.Append(ArfJson.encode(key, value));            
        }

        /// <summary>
        /// Reads the last character, so the builder must not be empty; WriteMessage's leading '{'
        /// and the "key":{ prefix written by the object encoders make sure it is not.
        /// </summary>
        private void EncodeSeparator(StringBuilder sb)
        {
            switch (sb[sb.Length - 1])
            {
                case ',':
                case '{':
                    break;
                default:
                    sb.Append(',');
                    break;
            }

        }

    }
}
