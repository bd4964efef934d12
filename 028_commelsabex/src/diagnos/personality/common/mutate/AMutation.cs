using com.melsabex.diagnos.cmp.mutate;
using com.melsabex.util.classfile;
using com.melsabex.diagnos.cmp.directives;

namespace com.melsabex.diagnos.personality.common.mutate
{
    /// <summary>
    ///  A skeletal implementation of the <code>IMutation</code> interface.
    ///  <p>
    ///  Since subclasses implementing <code>IMutation</code> generally require
    //   some initialization, this class provides the initialization code.
    public abstract class AMutation : IMutation
    {
        // instance field
        private DGCompilerSettings fSettings;
        private IModeledClass fTargetClass;
        private IClassMutator fMutator;

        /// <summary>
        /// The references are stored as given, with no null checks. Subclasses read them back
        /// through the getters, usually inside mutate.
        /// </summary>
        protected internal AMutation(DGCompilerSettings settings, IClassMutator mutator, IModeledClass targetClass)
        {
            fSettings = settings;
            fMutator = mutator;
            fTargetClass = targetClass;
        }
        /// <summary>
        /// Access the compiler settings used by the compiler.
        /// </summary>
        /// <returns> The compiler settings used by the compiler. </returns>
        protected internal virtual DGCompilerSettings getSettings()
        {
            return fSettings;
        }
        /// <summary>
        /// Access the target class of this mutation.
        /// </summary>
        /// <returns> The target class of this mutation. </returns>
        protected internal virtual IModeledClass getTargetClass()
        {
            return fTargetClass;
        }
        /// <summary>
        /// Access the target method's mutator.
        /// </summary>
        /// <returns> The target method's mutator. </returns>
        protected internal virtual IClassMutator getClassMutator()
        {
            // This returns the mutator passed to the constructor, so the mutation works through
            // the same mutator that created it.
            return fMutator;
        }

        // IMutation interface methods
        public abstract void mutate();
    }
}
