namespace com.melsabex.util.feedback
{
   
    /// <summary>  Defines two constants that people who want to block or take over outputting
    /// of console status information may want to use.
    /// 
    /// 
    /// </summary>
    /// <seealso cref="SystemErrorConsoleFeedback">
    /// </seealso>
    /// <seealso cref="SystemOutputConsoleFeedback">
    /// </seealso>
    public class AFeedbackModuleConstants
    {
        /// <summary> Constant for use with methods that allow specifying
        /// target for default feedback.
        /// 
        /// 
        /// </summary>
        /// <seealso cref="#setGlobalDefaults">
        /// </seealso>
        public const string kDefaultToSystemError = "DefaultSystemError";

        /// <summary> Constant for use with methods that allow specifying
        /// target for default feedback.
        /// 
        /// 
        /// </summary>
        /// <seealso cref="#setGlobalDefaults">
        /// </seealso>
        public const string kDefaultToSystemOut = "DefaultSystemOut";
    }
}
