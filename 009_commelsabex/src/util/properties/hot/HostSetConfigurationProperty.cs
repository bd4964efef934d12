/*
 * Turns a comma-separated list of hosts into a set of IPAddress values and writes such a set back
 * as a quoted, comma-separated list. A host that cannot be resolved produces a warning and is left
 * out, so convert returns whatever did resolve rather than failing. Both the parsed names and the
 * resulting addresses are sets, so duplicates collapse.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using com.melsabex.util.feedback;
using com.melsabex.util.text;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.dotnetglue;

namespace com.melsabex.util.properties.hot {
    public class HostSetConfigurationProperty : ConfigurationProperty {
        /// <summary>
        /// The default here is an empty set.
        /// </summary>
        public HostSetConfigurationProperty(string name, string descriptionKey, IModuleFeedbackChannel feedback,
            Module module, IStringLocalizer localizer) : base(name, new HashSetGlue(), descriptionKey, feedback,
            module, localizer) {
        }

        public HostSetConfigurationProperty(string name, SetGlue defaultValue, string description, string unitsKey,
            bool isHot, bool isNullValid, IModuleFeedbackChannel feedback, Module module,
            IStringLocalizer localizer) : base(name, defaultValue, description, unitsKey, isHot, isNullValid, feedback,
            module, localizer) {
        }

        public override object convert(string s) {
            SetGlue values = new HashSetGlue();
            SetGlue hosts = StringUtils.parseAndTrimListToSet(s, ",");
            for (IteratorGlue it = hosts.iterator(); it.hasNext();) {
                String host = ((string) it.next()).Trim();
                // Any exception from resolving one host is reported as a warning, and the loop
                // continues with the next host.
                try {
                    values.add(CoreCompat.GetAddress(host));
                }
                catch (Exception e) {
                    getFeedback().warn(formatLocalizedMessage("Hot_Property_Invalid_Message", e.Message,
                        host));
                }
            }

            // May be empty if every host failed to resolve.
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
                    // Each address is written as the name CoreCompat.GetHostName gives back, which
                    // need not be the text that was originally entered. The order follows the
                    // set's iteration, and a null or empty set gives "\"\"".
                    sb.Append(CoreCompat.GetHostName((IPAddress) it.next()));
                }
            }

            sb.Append('\"');
            return sb.ToString();
        }
    }
}
