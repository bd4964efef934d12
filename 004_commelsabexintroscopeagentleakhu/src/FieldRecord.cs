using System;

using com.melsabex.dotnetglue.java.lang;
using com.melsabex.wilyassert;

namespace com.melsabex.introscope.agent.leakhunter {
    /// <summary>
    /// Reversible functionalities for doing string-based lookups into the database of assigned fields.
    /// </summary>
    internal sealed class FieldRecord {
        /// <summary>
        /// A zero-length collection for use where no fields have been assigned.
        /// </summary>
        public static readonly string[] kZeroLengthAssignedFields = new string[0];

        private const string kClassAndFieldSeparator = ".";
        private const string kInternalSeparator = "!";

        private FieldRecord() {
        }

        public static string create(string fieldClassName, string fieldName) {
            // The key puts the field name first, as "name!Class", so sorting groups fields by
            // name.
            return fieldName + kInternalSeparator + fieldClassName;
        }

        /// <summary>
        /// Returns the name of the class in which this field appears.
        /// </summary>
        /// <returns> The class name of the class that contains the data member in question </returns>
        public static string getFieldClassName(string field) {
            // Everything after the first "!" is the class; with no "!" IndexOf is -1 and the whole
            // string is returned.
            return field.Substring(field.IndexOf(kInternalSeparator) + kInternalSeparator.Length);
        }

        /// <summary>
        /// Returns the name of this field, without its class.
        /// </summary>
        public static string getFieldName(string field) {
            // Throws when the record has no "!", because IndexOf returns -1.
            return field.Substring(0, field.IndexOf(kInternalSeparator));
        }

        /// <summary>
        /// Returns the absolute "path" of the field: "class.blah.blah.Something.fieldname". This is good for displaying to a
        /// user.
        /// </summary>
        public static string getFullyQualifiedFieldName(string field) {
            int bangIndex = field.IndexOf(kInternalSeparator);
            // "count!Foo.Bar" becomes "Foo.Bar.count".
            return field.Substring(bangIndex + kInternalSeparator.Length) + kClassAndFieldSeparator + field.Substring(0, bangIndex);
        }
    }
}
