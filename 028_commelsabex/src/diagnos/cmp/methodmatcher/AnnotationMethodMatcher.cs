namespace com.melsabex.diagnos.cmp.methodmatcher {
    using System;
    using com.melsabex.util.classfile;
    using com.melsabex.diagnos.cmp.log;

    public sealed class AnnotationMethodMatcher : IMethodMatcher {
        private IClassName fClassName;

        public AnnotationMethodMatcher(IClassName name) {
            // A null name is rejected here, so matches and Equals can dereference fClassName
            // without a check.
            if (name == null) {
                throw new System.NullReferenceException();
            }
            fClassName = name;
        }

        /// <summary>
        /// Takes a method and checks to see if it has an annotation
        /// matching the class name provided to the constructor.
        /// Returns true if it has it, and false otherwise.
        /// </summary>
        /// <param name="method"> the code being instrumented </param>
        /// <returns> true if the method has the specified annotation </returns>
        public bool IMethodMatcher_matches(IModeledMethod method) {
            // On a match, skip cause 16384 and the annotation name are recorded on the current log
            // session.
            bool success = method.containsAnnotation(fClassName);
            if (success) {
                CompilerLogDetails logDetails = CompilerLogDetailsSession.getCurrent();
                logDetails.setSkipCause(CompilerLogDetails.kSkipAnnotationMethosMatcher);
                logDetails.setAnnotationName(fClassName.getContainerAndPackageAndNameString());
            }
            return success;
        }

        public override String ToString() {
            return "[NamedMethodMatcher: Annotation=" + fClassName + "]";
        }

        public override bool Equals(Object o) {
            if (o is AnnotationMethodMatcher) {
                AnnotationMethodMatcher castM = (AnnotationMethodMatcher)o;
                return fClassName.Equals(castM.fClassName);
            }
            return false;
        }

        /// <returns> hashCode
        /// </returns>
        public override int GetHashCode() {
            // The hash comes from ToString, which depends only on fClassName, so it stays
            // consistent with Equals as long as IClassName's ToString agrees with its Equals.
            return ToString().GetHashCode();
        }
    }
}
