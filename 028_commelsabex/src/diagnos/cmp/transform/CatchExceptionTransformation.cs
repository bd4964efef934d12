using com.melsabex.util.classfile;
using com.melsabex.diagnos.cmp.directives;
using com.melsabex.diagnos.cmp.log;
using com.melsabex.diagnos.cmp.mutate;

namespace com.melsabex.diagnos.cmp.transform
{
    /// <summary>
    ///  A method transformation that instruments caught exceptions in every
    //   method of a class that has bytecode.
    ///  </summary>
    public sealed class CatchExceptionTransformation : AEveryMethodTransformation
    {
        // instance fields
        private IClassName fInstrumentationClassName;

        // instance methods
        public CatchExceptionTransformation(ICompilerLog log, IClassName instrumentationClassName)
            : base(log)
        {
            fInstrumentationClassName = instrumentationClassName;
        }

        /// <summary>
        /// Returns the instrumentation class name.
        /// </summary>
        /// <returns>The instrumentation class name.</returns>
        public IClassName getInstrumentationClassName()
        {
            return fInstrumentationClassName;
        }

        // inherited doc comment
        protected internal override bool doShouldProcessClass(DGCompilerSettings settings, IModeledClass targetClass)
        {
            // Every class is accepted, so the selection happens per method.
            return true;
        }

        // inherited doc comment
        protected internal override bool doShouldMutateMethod(DGCompilerSettings settings, IModeledMethod targetMethod)
        {
            // Methods without bytecode have no body to instrument, so they yield no mutation.
            return targetMethod.hasBytecode();
        }

        // inherited doc comment
        protected internal override IMutation doGenerateMethodMutation(DGCompilerSettings settings, IMethodMutator mutator, IModeledMethod targetMethod)
        {
            // This transformation is passed along so the mutation can reach the instrumentation
            // class name.
            return mutator.newCatchExceptionMethodMutation(settings, targetMethod, this);
        }

        public override builder.ITransformationBuilder generateTransformationBuilder(directives.builder.CompilerSettingsBuilder builder)
        {
            // The settings builder argument is not used here.
            return new com.melsabex.diagnos.cmp.transform.builder.CatchExceptionTransformationBuilder();
        }
    }
}
