namespace com.melsabex.diagnos.cmp.transform
{
    /// <summary>
    ///  An abstract class containing constants necessary for any implementation of
    ///  <code>IIntroscopeMethodSubstituter</code>.
    /// </summary>
    /// <seealso cref= IIntroscopeMethodSubstituter </seealso>
    public abstract class KResultSubstituterConstants
    {
        public const string kSubstituteResultMethodName = "ProbeBuilderEntryPoint_substituteResult";
        /// <summary>
        /// This JVM-style descriptor takes two Objects and a String and returns an Object. It must
        /// stay paired with kSubstituteResultMethodName.
        /// </summary>
        public const string kSubstituteResultMethodSignature = "(Ljava/lang/Object;Ljava/lang/Object;Ljava/lang/String;)Ljava/lang/Object;";

        // impossible to instantiate
        protected KResultSubstituterConstants() { }
    }
}
