/*
 * Lays out a template for transformations: the public generateMutations methods decide whether to
 * act on a class or a single method, and the actual choices and mutation building go through
 * private forwarding methods to abstract do* hooks that subclasses supply. The class-level path
 * can yield one class mutation plus one mutation per declared method, while the method-level path
 * yields at most one. Both return the shared zero-length array when the class is not to be
 * processed, so callers never receive null.
 */
using com.melsabex.util.classfile;
using com.melsabex.diagnos.cmp.mutate;
using com.melsabex.diagnos.cmp.directives;
using com.melsabex.diagnos.cmp.log;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.diagnos.cmp.transform
{
    /// <summary>
    ///  A skeletal implementation of the <code>ITransformation</code> interface that
    //   handles transformations affecting either class or methods.
    public abstract class AClassAndEveryMethodTransformation : ITransformation
    {
        /// <summary>
        /// Set once by the constructor; subclasses reach it only through getLog.
        /// </summary>
        private ICompilerLog fLog;

        // instance methods
        protected internal AClassAndEveryMethodTransformation(ICompilerLog log)
        {
            fLog = log;
        }

        protected internal ICompilerLog getLog()
        {
            return fLog;
        }


        /// <summary>
        /// These private wrappers only forward to the do* hooks, so the hooks are the single place
        /// subclasses change behaviour.
        /// </summary>
        private bool shouldProcessClass(DGCompilerSettings settings, IModeledClass targetClass)
        {
            return doShouldProcessClass(settings, targetClass);
        }

        private bool shouldMutateClass(DGCompilerSettings settings, IModeledClass targetClass)
        {
            return doShouldMutateClass(settings, targetClass);
        }

        private IMutation generateClassMutation(DGCompilerSettings settings, IClassMutator mutator, IModeledClass targetClass)
        {
            return doGenerateClassMutation(settings, mutator, targetClass);
        }

        private bool shouldMutateMethod(DGCompilerSettings settings, IModeledMethod targetMethod)
        {
            return doShouldMutateMethod(settings, targetMethod);
        }

        private IMutation generateMethodMutation(DGCompilerSettings settings, IMethodMutator mutator, IModeledMethod targetMethod)
        {
            return doGenerateMethodMutation(settings, mutator, targetMethod);
        }

        /// <summary>
        /// The class mutation, when wanted, is added before any method mutation, and method
        /// mutations follow the order of getAllDeclaredMethods. For example, a class the hooks
        /// accept, with a class mutation and two of three methods accepted, gives an array of three
        /// mutations, class first.
        /// </summary>
        public IMutation[] generateMutations(DGCompilerSettings settings, IModeledClass targetClass, IClassMutator mutator)
        {
            if (shouldProcessClass(settings, targetClass))
            {
                ListGlue list = new ArrayListGlue();
                if (shouldMutateClass(settings, targetClass))
                {
                    IMutation mut = generateClassMutation(settings, mutator, targetClass);
                    list.add(mut);
                }

                // Declared methods are walked one at a time; each is tested on its own, so
                // rejecting one does not stop the rest.
                IteratorGlue methodIterator = targetClass.getAllDeclaredMethods();
                while (methodIterator.hasNext())
                {
                    IModeledMethod method = (IModeledMethod)methodIterator.next();
                    if (shouldMutateMethod(settings, method))
                    {
                        IMutation mut = generateMethodMutation(settings, mutator, method);
                        list.add(mut);
                    }
                }
                // The list is copied out with the shared zero-length array as argument; an
                // accepted class with nothing to mutate therefore still returns an empty array
                // rather than null.
                return (IMutation[])list.toArray(IMutation_Fields.kZeroLengthArray);
            }
            return IMutation_Fields.kZeroLengthArray;
        }

        /// <summary>
        /// The process check uses the method's owning class, and the class-mutation hooks are not
        /// consulted on this path, so only method mutations can come from it.
        /// </summary>
        public IMutation[] generateMutations(DGCompilerSettings settings, IModeledMethod targetMethod, IMethodMutator mutator)
        {
            if (shouldProcessClass(settings, targetMethod.getModeledClass()))
            {
                ListGlue list = new ArrayListGlue();
                com.melsabex.wilyassert.Assertion.melsabexAssert(false);
                if (shouldMutateMethod(settings, targetMethod))
                {
                    IMutation mut = generateMethodMutation(settings, mutator, targetMethod);
                    list.add(mut);
                }
                return (IMutation[])list.toArray(IMutation_Fields.kZeroLengthArray);
            }
            return IMutation_Fields.kZeroLengthArray;
        }

        // abstract methods
        protected internal abstract bool doShouldProcessClass(DGCompilerSettings settings, IModeledClass targetClass);
        /// <summary>
        /// Subclasses that only touch classes or only touch methods fix the unused pair of these
        /// hooks to false.
        /// </summary>
        protected internal abstract bool doShouldMutateClass(DGCompilerSettings settings, IModeledClass targetClass);
        protected internal abstract bool doShouldMutateMethod(DGCompilerSettings settings, IModeledMethod targetMethod);
        protected internal abstract IMutation doGenerateClassMutation(DGCompilerSettings settings, IClassMutator mutator, IModeledClass targetClass);
        protected internal abstract IMutation doGenerateMethodMutation(DGCompilerSettings settings, IMethodMutator mutator, IModeledMethod targetMethod);

        /// <summary>
        /// Left abstract here so each concrete transformation states whether it changes class
        /// structure and how to build its own builder.
        /// </summary>
        public abstract bool isClassStructureAltering();
        public abstract builder.ITransformationBuilder generateTransformationBuilder(directives.builder.CompilerSettingsBuilder builder);
    }
}
