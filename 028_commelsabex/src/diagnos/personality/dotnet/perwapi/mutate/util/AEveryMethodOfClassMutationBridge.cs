using com.melsabex.diagnos.cmp.mutate;
using com.melsabex.util.classfile;

namespace com.melsabex.diagnos.personality.dotnet.perwapi.mutate.util
{
    /// <summary>
    /// Just to reduce code duplication around the workaround of not being able to do cast from interface to generic to interface.
    /// </summary>
    public abstract class AEveryMethodOfClassMutationBridge : IMutation
    {
        /// <summary>
        /// Every method this class declares is offered to the mutation, and the subclass filters
        /// them.
        /// </summary>
        private readonly IModeledClass fTargetClass;

        protected abstract IMutation newMethodMutation(IModeledMethod method);
  
        protected abstract bool shouldMutateMethod(IModeledMethod method);
 
        protected AEveryMethodOfClassMutationBridge(IModeledClass targetClass)
        {
            fTargetClass = targetClass;
        }

        /// <summary>
        /// Builds and runs one mutation per selected method, in iterator order. A method that is
        /// not selected is skipped without being logged.
        /// </summary>
        public void mutate()
        {
            dotnetglue.java.util.IteratorGlue iterator = fTargetClass.getAllDeclaredMethods();
			while (iterator.hasNext())
			{
                IModeledMethod method = (IModeledMethod)iterator.next();
				if (shouldMutateMethod(method))
                {
                    IMutation mutation = newMethodMutation(method);
					mutation.mutate();
                }
			}
        }
    }
}
