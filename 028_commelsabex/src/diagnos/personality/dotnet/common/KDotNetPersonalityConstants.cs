namespace com.melsabex.diagnos.personality.dotnet.common
{
    /// <summary>
    /// Approach ported from Java branch...
    /// </summary>
    public abstract class KDotNetPersonalityConstants
    {
        /// <summary>
        /// These are the standard CLI metadata names for instance and type constructors. Being
        /// static readonly rather than const, they are read at run time instead of being copied
        /// into callers.
        /// </summary>
        public static readonly string kInstanceConstructorMethodNameString = ".ctor";
        public static readonly string kClassConstructorMethodNameString = ".cctor";

        // Don't instantiate me...
        private KDotNetPersonalityConstants() { }
    }
}
