/*
 * Matches methods that the modeled method reports as complex, and records a complexity skip cause
 * on the current compiler log details whenever one matches. The restricted flag given at
 * construction is passed straight to isComplex. It also fixes identity: two matchers are equal,
 * and hash alike through ToString, exactly when their flags agree.
 */
namespace com.melsabex.diagnos.cmp.methodmatcher {
    using System;
    using com.melsabex.diagnos.cmp.log;
    using com.melsabex.util.classfile;

    public sealed class ComplexMethodMatcher : IMethodMatcher {
        private bool fConsiderRestricted;
        public ComplexMethodMatcher() : this(false) {
        }
        /// <param name="considerRestricted"> if true it will ignore synchronized, strictfp and native as reasons for being
        /// considered complex. </param>
        public ComplexMethodMatcher(bool considerRestricted) {
            fConsiderRestricted = considerRestricted;
        }

        public bool IMethodMatcher_matches(IModeledMethod input) {
            // The flag is forwarded unchanged; what counts as complex is decided entirely by the
            // modeled method.
            bool success = input.isComplex(fConsiderRestricted);
            if (success) {
                // Logging happens only on a match, so a method that does not match leaves the
                // session's skip cause untouched.
                CompilerLogDetails logDetails = CompilerLogDetailsSession.getCurrent();
                logDetails.setSkipCause(CompilerLogDetails.kSkipComplexMethodMatcher);
            }
            return success;
        }

        public override String ToString() {
            return "[ComplexMethodMatcher: ConsiderRestricted=" + fConsiderRestricted + "]";
        }

        public override bool Equals(Object o) {
            if (o is ComplexMethodMatcher) {
                ComplexMethodMatcher castM = (ComplexMethodMatcher)o;
                return fConsiderRestricted == castM.fConsiderRestricted;
            }
            return false;
        }

        /// <returns> hashCode
        /// </returns>
        public override int GetHashCode() {
            return ToString().GetHashCode();
        }
    }
}
