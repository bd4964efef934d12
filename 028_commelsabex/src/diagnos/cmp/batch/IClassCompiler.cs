/*
 * Contract that takes one class, as a name and a byte array, and returns a byte array.
 */
namespace com.melsabex.diagnos.cmp.batch
{
	public interface IClassCompiler
	{
	  sbyte[] compileOneClass(string className, sbyte[] classBytes);
	}
}
