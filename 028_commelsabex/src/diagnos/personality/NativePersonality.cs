/*
 * Hands back whatever PERWAPIPersonality.getPERWAPIPersonality returns as the native
 * ICompilerPersonality.
 */
using com.melsabex.diagnos.personality.dotnet.perwapi;

namespace com.melsabex.diagnos.personality
{
    public abstract class NativePersonality
    {
        public static ICompilerPersonality getNativePersonality()
        {
            return PERWAPIPersonality.getPERWAPIPersonality();
        }
    }
}
