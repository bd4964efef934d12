/*
 * Validated tracer name wrapper. The private constructor forces all creation through
 * getTracerName. That method checks the string with the core identifier validator and rethrows a
 * rejection as a parser-level invalid tracer name exception. Equality and hashing are by the name
 * string.
 */
using com.melsabex.diagnos.cmp.directives.parser;
using com.melsabex.util.classfile.java;
using com.melsabex.util.classfile;

namespace com.melsabex.diagnos.cmp.directives {
    public sealed class TracerName {
        private string fName;

        private TracerName(string name) {
            fName = name;
        }

        public string getName() {
            return fName;
        }

        public override string ToString() {
            return getName();
        }

        public override bool Equals(object obj) {
            return obj is TracerName && getName().Equals(((TracerName) obj).getName());
        }

        public override int GetHashCode() {
            return getName().GetHashCode();
        }

        /// <summary>
        /// The InvalidIdentifierException is converted so callers only see
        /// DGInvalidTracerNameException, which carries the identifier reported by the validator.
        /// </summary>
        public static TracerName getTracerName(string name) {
            try {
                ClassFileValidationUtilities.validateCoreJavaIdentifier(name);
            } catch (InvalidIdentifierException e) {
                throw new DGInvalidTracerNameException(e.getIdentifier());
            }

            return new TracerName(name);
        }
    }
}
