/*
 * Static helpers for compiler settings. The first decides whether a method should be left
 * uninstrumented for a tracer group, consulting the group's enabled state and filter. The second
 * produces fixed-width, right-aligned keys from strings by left-padding with spaces and keeping
 * the tail.
 */
using com.melsabex.diagnos.cmp.directives;
using com.melsabex.diagnos.cmp.log;
using com.melsabex.diagnos.cmp.tracer;
using com.melsabex.util.classfile;
using com.melsabex.util.text;
using com.melsabex.diagnos.cmp;
using com.melsabex.wilyassert;

namespace com.melsabex.diagnos.cmp.directives.utility {
    public class CompilerSettingsUtility {
        /// <summary>
        /// Padding text made only of spaces; its length fixes the width of every key returned by
        /// getKeyFromString.
        /// </summary>
        private const string kEmptyString = "                    ";

        private static readonly int kLength = kEmptyString.Length;

        /// <summary>
        /// A null group never skips; a disabled group always skips. For an enabled group, the class
        /// filter is consulted only when checkClass is true, and a class skip is logged with the
        /// flag name. Otherwise the two method-level filters decide.
        /// </summary>
        public static bool shouldSkipMethodInClassForTracerGroup(ICompilerLog log, IModeledClass theClass,
            IModeledMethod theMethod, bool checkClass,
            TracerGroup tracerGroup) {
            bool skip = false;

            if (tracerGroup != null) {
                if (tracerGroup.isEnabled()) {
                    if (checkClass) {
                        if (tracerGroup.shouldSkipInstrumentationInClass(theClass)) {
                            log.ICompilerLog_logSkippedClassForFlag(tracerGroup.getName().getName());
                            skip = true;
                        }
                    }

                    if (!skip) {
                        bool skipFromClass = tracerGroup.shouldSkipInstrumentationInClassForMethod(theClass, theMethod);
                        bool skipFromMethod = tracerGroup.shouldSkipFlaggedMethod(theMethod);
                        // The non-short-circuit | makes both filter checks run even when the first
                        // already returns true.
                        skip = skipFromClass | skipFromMethod;
                    }
                } else {
                    skip = true;
                }
            }

            return skip;
        }

        /// <summary>
        /// For example, a 3-character s yields kLength − 3 spaces followed by s. An s longer than
        /// kLength keeps only its last kLength characters. A null s concatenates as empty, giving
        /// all spaces.
        /// </summary>
        public static string getKeyFromString(string s) {
            string result = kEmptyString + s;

            return result.Substring(result.Length - kLength);
        }
    }
}
