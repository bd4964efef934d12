/*
 * Holds the .NET method names that mark instance and class (static) constructors.
 */
namespace com.melsabex.diagnos.personality.dotnet.common
{
	public abstract class KDotNetPersonalityConstants
	{
		public static readonly string kInstanceConstructorMethodNameString = ".ctor";
		public static readonly string kClassConstructorMethodNameString = ".cctor";
		
		/// <summary>
		/// The private constructor keeps this holder of constants from being built.
		/// </summary>
		private KDotNetPersonalityConstants()
		{
		}
	}
}
