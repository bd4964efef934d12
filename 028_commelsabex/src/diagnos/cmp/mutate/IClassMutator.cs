/*
 * Class-level counterpart of IMethodMutator, which it extends. It adds class forms of the
 * instrumented check, the marking and the preflight, and factories for mutations that substitute a
 * superclass, a static field or a static method. It can also write a disassembly to a stream.
 */
namespace com.melsabex.diagnos.cmp.mutate
{
	using com.melsabex.diagnos.cmp.directives;
	using com.melsabex.diagnos.cmp.transform;
	using com.melsabex.util.classfile;

	public interface IClassMutator : IMethodMutator
	{
	  void throwIfAlreadyInstrumented(IModeledClass targetClass);
	  void markInstrumented(DGCompilerSettings settings, IModeledClass targetClass);
	  void preflight(DGCompilerSettings settings, IModeledClass targetClass);
	  IMutation newSubstituteSuperclassClassMutation(DGCompilerSettings settings, IModeledClass targetClass, SubstituteClassTransformation transform);
	  IMutation newSubstituteStaticFieldClassMutation(DGCompilerSettings settings, IModeledClass targetClass, SubstituteStaticFieldTransformation transform);

	  IMutation newSubstituteStaticMethodClassMutation(DGCompilerSettings settings, IModeledClass targetClass, SubstituteStaticMethodTransformation transform);

	  void disassemble(System.IO.StreamWriter ps);
	}
}
