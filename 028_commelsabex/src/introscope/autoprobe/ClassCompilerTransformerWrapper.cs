using com.melsabex.diagnos.cmp.batch;
using com.melsabex.introscope.agent.transformer;

namespace com.melsabex.introscope.autoprobe
{
	/// <summary>
	/// An interface for a class file transformer based upon the Java ClassCompliler
	/// </summary>

	public interface ClassCompilerTransformerWrapper : ClassFileTransformer
	{
		/// <summary>
		/// Class bytes come in and go out as sbyte[], so byte[] data has to be converted at this
		/// boundary.
		/// </summary>
		sbyte[] transform(string className, sbyte[] classBeingRedefined, IClassCompiler compiler);
	}
}
