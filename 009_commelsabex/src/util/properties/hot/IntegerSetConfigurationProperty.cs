/*
 * Parses a comma-separated list into a set of IntegerGlue values and formats such a set back as a
 * quoted, comma-separated string. Entries that fail to parse with a FormatException produce a
 * warning and are skipped, so one bad entry does not discard the rest. Because both the split text
 * and the result are sets, repeated entries appear once.
 */
using System;
using com.melsabex.util.feedback;
using com.melsabex.util.text;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue;
using com.melsabex.dotnetglue.java.util;
using StringBuilder = System.Text.StringBuilder;

namespace com.melsabex.util.properties.hot {
    public class IntegerSetConfigurationProperty : ConfigurationProperty {
        /// <summary>
        /// The default here is an empty set.
        /// </summary>
        public IntegerSetConfigurationProperty(string name, string descriptionKey, IModuleFeedbackChannel feedback,
            Module module, IStringLocalizer localizer) : base(name, new HashSetGlue(), descriptionKey, feedback, module,
            localizer) {
        }

        public IntegerSetConfigurationProperty(string name, SetGlue defaultValue, string descriptionKey,
            string unitsKey, bool isHot, bool isNullValid, IModuleFeedbackChannel feedback, Module module,
            IStringLocalizer localizer) : base(name, defaultValue, descriptionKey, unitsKey, isHot, isNullValid,
            feedback, module, localizer) {
        }

        public override object convert(string s) {
            SetGlue values = new HashSetGlue();
            SetGlue ports = StringUtils.parseAndTrimListToSet(s, ",");
            for (IteratorGlue it = ports.iterator(); it.hasNext();) {
                string port = ((string) it.next()).Trim();
                try {
                    values.add(new IntegerGlue(port));
                }
                catch (FormatException e) {
                    getFeedback().warn(formatLocalizedMessage("Hot_Property_Invalid_Message", e.Message,
                        port));
                }
            }

            // May be empty when no entry parsed.
            return values;
        }

        public override string toString(object v) {
            StringBuilder sb = new StringBuilder();
            sb.Append('\"');
            if (v != null) {
                IteratorGlue it = ((SetGlue) v).iterator();
                string separator = "";
                while (it.hasNext()) {
                    sb.Append(separator);
                    separator = ",";
                    // Each element is written through its own string form, in set iteration order,
                    // joined with "," and no spaces.
                    sb.Append(it.next());
                }
            }

            sb.Append('\"');
            return sb.ToString();
        }
    }
}
