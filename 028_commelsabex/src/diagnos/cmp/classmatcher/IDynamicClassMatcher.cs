/*
 * Contract that exposes one class name.
 */
namespace com.melsabex.diagnos.cmp.classmatcher
{
	using com.melsabex.util.classfile;

	public interface IDynamicClassMatcher
	{
	  IClassName getClassName();
	}
}
