using com.melsabex.diagnos.cmp.directives;
using com.melsabex.diagnos.cmp.log;
using com.melsabex.diagnos.cmp.mutate;
using com.melsabex.util.classfile;

namespace com.melsabex.diagnos.cmp.transform
{
    /// <summary>
    ///  Transformation to initialize the agent.
    ///  <p>
    ///  Adds a method call to instrumentation agent initialization
    //   at the beginning of main().
    ///  </summary>
    /// <seealso cref= com.melsabex.introscope.mutate.AgentInitializationMethodMutation AgentInitializationMethodMutation
    ///  </seealso>
    public sealed class AgentInitializationTransformation : AEveryMethodTransformation
    {
        // instance fields
        private IClassName fInstrumentationClassName;

        // instance methods
        public AgentInitializationTransformation(ICompilerLog log, IClassName instrumentationClassName)
            : base(log)
        {
            fInstrumentationClassName = instrumentationClassName;
        }

        /// <summary>
        /// Returns the instrumentation class name.
        /// </summary>
        /// <returns>The instrumentation class name.
        /// </returns>
        public IClassName getInstrumentationClassName()
        {
            return fInstrumentationClassName;
        }

        // inherited doc comment
        protected internal override bool doShouldProcessClass(DGCompilerSettings settings, IModeledClass targetClass)
        {
            // Every class is accepted, so the method filter alone decides what gets mutated.
            return true;
        }

        // inherited doc comment
        protected internal override bool doShouldMutateMethod(DGCompilerSettings settings, IModeledMethod targetMethod)
        {
            // Only entry points that have bytecode qualify, since a method without bytecode has no
            // body to add the initialization call to.
            return targetMethod.isEntryPoint() && targetMethod.hasBytecode();
        }

        // inherited doc comment
        protected internal override IMutation doGenerateMethodMutation(DGCompilerSettings settings, IMethodMutator mutator, IModeledMethod targetMethod)
        {
            // This transformation is passed along so the mutation can read
            // getInstrumentationClassName.
            return mutator.newAgentInitializationMethodMutation(settings, targetMethod, this);
        }

        // inherited doc comment
        public override builder.ITransformationBuilder generateTransformationBuilder(directives.builder.CompilerSettingsBuilder builder)
        {
            // The settings builder argument is not used, so every call returns a fresh builder
            // with no state.
            return new com.melsabex.diagnos.cmp.transform.builder.AgentInitializationTransformationBuilder();
        }
    }
}
