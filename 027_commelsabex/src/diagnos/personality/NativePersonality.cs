using com.melsabex.diagnos.personality.dotnet.perwapi;

namespace com.melsabex.diagnos.personality
{
	
	
	/// <summary> Hides a necessary cast for implementation compatibility with other environments.
	/// </summary>
	public abstract class NativePersonality
	{
		/// <summary>
		/// Callers receive the PERWAPI personality typed as ICompilerPersonality.
		/// </summary>
		public static ICompilerPersonality getNativePersonality()
		{
			return PERWAPIPersonality.getPERWAPIPersonality();
		}
	}
}
