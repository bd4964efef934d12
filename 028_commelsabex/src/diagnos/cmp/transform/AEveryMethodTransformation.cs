using com.melsabex.util.classfile;
using com.melsabex.diagnos.cmp.log;
using com.melsabex.diagnos.cmp.mutate;
using com.melsabex.diagnos.cmp.directives;

namespace com.melsabex.diagnos.cmp.transform
{
    /// <summary>
    ///  A skeletal implementation of the <code>ITransformation</code> interface that
    //   handles transformations that only affect each method in a class.
    ///  </summary>
    public abstract class AEveryMethodTransformation : AClassAndEveryMethodTransformation
    {
        protected internal AEveryMethodTransformation(ICompilerLog log)
            : base(log)
        {
        }

        /// <summary>
        ///  {@inheritDoc}
        /// </summary>
        /// <returns> <code>false</code> </returns>
        protected internal override bool doShouldMutateClass(DGCompilerSettings settings, IModeledClass targetClass)
        {
            // Because this always returns false, generateMutations never asks for a class
            // mutation, and doGenerateClassMutation stays unreached.
            return false;
        }

        /// <summary>
        ///  {@inheritDoc}
        /// </summary>
        /// <returns> <code>null</code> </returns>
        protected internal override IMutation doGenerateClassMutation(DGCompilerSettings settings, IClassMutator mutator, IModeledClass targetClass)
        {
            // This is reached only by a direct call, since doShouldMutateClass blocks the normal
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
            // A subclass that changes class structure must override this.
            return false;
        }
    }
}
