using com.melsabex.util.classfile;
using com.melsabex.diagnos.cmp.log;
using com.melsabex.diagnos.cmp.mutate;
using com.melsabex.diagnos.cmp.directives;

namespace com.melsabex.diagnos.cmp.transform
{
    /// <summary>
    ///  A skeletal implementation of the <code>ITransformation</code> interface that
    //   handles transformations that only affect classes, not their methods.
    public abstract class AClassTransformation : AClassAndEveryMethodTransformation
    {
        protected internal AClassTransformation(ICompilerLog log)
            : base(log)
        {
        }

        /// <summary>
        ///  {@inheritDoc}
        /// </summary>
        /// <returns> <code>false</code> </returns>
        protected internal override bool doShouldMutateMethod(DGCompilerSettings settings, IModeledMethod targetMethod)
        {
            // Because this always returns false, the base class never calls
            // doGenerateMethodMutation for class-only transformations.
            return false;
        }

        /// <summary>
        ///  {@inheritDoc}
        ///  <p>
        //   Generates nothing since this transformation does not generate
        //   method mutations.
        ///  </summary>
        /// <returns> <code>null</code> </returns>
        protected internal override IMutation doGenerateMethodMutation(DGCompilerSettings settings, IMethodMutator mutator, IModeledMethod targetMethod)
        {
            // This is reached only by a direct call, since doShouldMutateMethod blocks the normal
            // path.
            com.melsabex.wilyassert.Assertion.unimplemented();
            return null;
        }

        /// <summary>
        ///  {@inheritDoc}
        ///  <p>
        //   Returns <code>false</code> for an <code>ITransformation</code>
        //   that does not alter class structure.
        ///  </summary>
        /// <returns> <code>false</code> </returns>
        public override bool isClassStructureAltering()
        {
            // A subclass that adds or removes class members must override this.
            return false;
        }
    }
}
