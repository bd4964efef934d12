/*
 * Parses a comma-separated string into an ordered list of trimmed strings and writes such a list
 * back as one quoted, comma-joined string. Unlike the set-based properties, order is kept and
 * repeated entries stay. Empty entries are dropped during parsing.
 */
using System;
using System.Text;
using com.melsabex.util.feedback;
using com.melsabex.util.text;
using com.melsabex.dotnetglue.java.util;
namespace com.melsabex.util.properties.hot
{
    public class StringListConfigurationProperty : ConfigurationProperty
    {
        /// <summary>
        /// Both short forms start with an empty list as the default.
        /// </summary>
        public StringListConfigurationProperty(string name, string descriptionKey, IModuleFeedbackChannel feedback,
            Module module, IStringLocalizer localizer) : base(name, new ArrayListGlue(), descriptionKey, feedback,
            module, localizer)
        {
        }

        public StringListConfigurationProperty(string name, IModuleFeedbackChannel feedback,
            Module module, IStringLocalizer localizer) : base(name, new ArrayListGlue(), feedback,
            module, localizer)
        {
        }

        public StringListConfigurationProperty(string name, ListGlue defaultValue, string descriptionKey,
            string unitsKey, bool isHot, bool isNullValid, IModuleFeedbackChannel feedback, Module module,
            IStringLocalizer localizer) : base(name, defaultValue, descriptionKey, unitsKey, isHot,
            isNullValid, feedback, module, localizer)
        {
        }

        public override object convert(string s)
        {
            ListGlue values = new ArrayListGlue();
            string[] stringValues = StringUtils.parseAndTrimList(s, ",");
            // A null result from splitting leaves the list empty instead of failing.
            if (stringValues != null)
            {
                for (int i=0;i<stringValues.Length;i++)
                {
                    string v = stringValues[ i ];
                    // Entries StringUtils.isEmpty reports as empty are skipped, and the rest are
                    // trimmed again before being added.
                    if (!StringUtils.isEmpty(v)) ((CollectionGlue)values).add(v.Trim());
                }
            }

            return values;
        }

        public override string toString(object v)
        {
            StringBuilder sb = new StringBuilder();
            // Output is wrapped in double quotes, so the list ["a", "b"] becomes "\"a,b\"", while
            // a null or empty list becomes "\"\"".
            sb.Append('\"');
            if (v != null)
            {
                IteratorGlue it = ((ListGlue)v).iterator();
                string separator = "";
                while (it.hasNext())
                {
                    sb.Append(separator);
                    separator = ",";
                    sb.Append(it.next());
                }
            }
            sb.Append('\"');
            return sb.ToString();
        }
    }
}
