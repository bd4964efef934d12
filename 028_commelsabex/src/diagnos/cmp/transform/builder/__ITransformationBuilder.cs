using com.melsabex.diagnos.cmp.log;
using com.melsabex.diagnos.cmp.transform;
using com.melsabex.util.classfile;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.diagnos.cmp.transform.builder
{
	/// <summary>
	/// A factory that creates <see cref="com.melsabex.diagnos.cmp.transform.ITransformation"/>
	/// instances.
	/// </summary>
	public interface ITransformationBuilder
	{
		/// <summary>
		/// Generates a <see cref="com.melsabex.diagnos.cmp.transform.ITransformation"/> based on the directive attributes held 
		/// by the builder.
		/// </summary>
		/// <param name="log">The compiler's error log.</param>
		/// <param name="instrumentationClass">The instrumentation class name, if globally 
		/// specified.</param>
		/// <param name="tracerGroups">Tracer group name to <see cref="com.melsabex.diagnos.cmp.directives.TracerGroup"/> map</param>
		/// <returns>A configured transformation object.</returns>
		ITransformation generateTransformation(ICompilerLog log, IClassName instrumentationClass, MapGlue tracerGroups);
	}

	/// <summary>
	/// Holds a shared empty array, so callers can return no builders without allocating one.
	/// </summary>
	public struct ITransformationBuilder_Fields
	{
		public static readonly ITransformationBuilder[] kZeroLengthArray;

		static ITransformationBuilder_Fields()
		{
			// An empty array is immutable in length, so this single instance can be shared.
			kZeroLengthArray = new ITransformationBuilder[0];
		}
	}
}
