using com.melsabex.dotnetglue.java.lang;
using com.melsabex.util.feedback;
using com.melsabex.util.topologicalsort;

namespace com.melsabex.util.extension
{
	/// <summary>
	/// An extension found but not loaded yet: what its manifest says about it, enough to sort
	/// extensions by their dependencies before loading them.
	/// </summary>
	public interface IExtensionProxy : ITopologicalSortNode
	{
		string IExtensionProxy_getName();

		string IExtensionProxy_getType();

		/// <returns>the names of the extensions this one depends on; empty when none</returns>
		string[] IExtensionProxy_getDependencies();

		/// <summary>Loads the extension.</summary>
		/// <exception cref="InvalidExtensionException">when the extension turns out invalid</exception>
		IExtension IExtensionProxy_newInstance(IModuleFeedbackChannel feedback, ClassLoaderGlue parentClassLoader);
	}
}
