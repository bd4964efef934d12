using ClassLoaderGlue = com.melsabex.dotnetglue.java.lang.ClassLoaderGlue;

namespace com.melsabex.introscope.agent.transformer.dynamic
{
	/// <summary>
	/// Decides whether classes from a loader may be instrumented.
	/// </summary>
	public interface IClassLoaderVerifier
	{
		/**
		 * Attests the provided class loader or provides certain guarantees when a class designator is created.
		 * @param c the loader to test.
		 * @return <code>true</code> if this loader can be instrumented, <code>false</code> otherwise.
		 */
		bool verify(ClassLoaderGlue c);
	}
}
