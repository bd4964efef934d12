namespace com.melsabex.diagnos.cmp.methodmatcher {
    using System;
    using com.melsabex.diagnos.cmp.log;
    using com.melsabex.util.classfile;

    public class AllExceptConstructorsMethodMatcher : IMethodMatcher {
        public AllExceptConstructorsMethodMatcher() {
        }

        /// <summary>
        /// Matches everything except instance and class constructors. On a match, skip cause 8192
        /// is recorded on the current compiler log session, which must exist.
        /// </summary>
        public virtual bool IMethodMatcher_matches(IModeledMethod method) {
            bool success = (!method.isInstanceConstructor() && !method.isClassConstructor());
            if (success) {
                CompilerLogDetails logDetails = CompilerLogDetailsSession.getCurrent();
                logDetails.setSkipCause(CompilerLogDetails.kSkipMethodAllExceptContructorMatches);
            }
            return success;
        }

        /// <summary>
        /// Only matches other AllExceptConstructorsMethodMatchers (all of which are considered equal).
        /// </summary>
        /// <param name="o"> the candidate object to compare.
        /// </param>
        /// <returns> True if the object is an AllExceptConstructorsMethodMatcher; false otherwise. </returns>
        public override bool Equals(object o) {
            // Every instance is equal to every other, which is consistent with the constant-string
            // hash.
            return o is AllExceptConstructorsMethodMatcher;
        }

        /// <returns> a hashcode for this object </returns>
        public override int GetHashCode() {
            return ToString().GetHashCode();
        }

        /// <returns> a string representation of this object </returns>
        public override String ToString() {
            return "[AllExceptConstructorsMethodMatcher]";
        }
    }
}
