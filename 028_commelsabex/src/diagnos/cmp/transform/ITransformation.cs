/*
 * Contract for a change that yields mutations, either for a class through a class mutator or for a
 * method through a method mutator. It can also give a builder tied to a settings builder, and it
 * reports whether it alters class structure.
 */
namespace com.melsabex.diagnos.cmp.transform
{
	using com.melsabex.diagnos.cmp.directives;
	using com.melsabex.diagnos.cmp.directives.builder;
	using com.melsabex.diagnos.cmp.mutate;
	using com.melsabex.diagnos.cmp.transform.builder;
	using com.melsabex.util.classfile;

	public interface ITransformation
	{
	  IMutation[] generateMutations(DGCompilerSettings settings, IModeledClass targetClass, IClassMutator mutator);
	  IMutation[] generateMutations(DGCompilerSettings settings, IModeledMethod targetMethod, IMethodMutator mutator);
	  ITransformationBuilder generateTransformationBuilder(CompilerSettingsBuilder builder);
	  bool isClassStructureAltering();
	}
}
