namespace com.melsabex.util.feedback
{
    /// <summary>
    /// This class is a simple extension of the feedback channel.
    /// </summary>
    public class SimpleModuleFeedbackChannel : ADefaultModuleFeedbackChannel
    {
        /// <summary>
        /// Both constructors only forward to the base class; this type adds no behaviour of its
        /// own.
        /// </summary>
        public SimpleModuleFeedbackChannel(IModuleFeedbackChannel original, string moduleName) : base(original, moduleName)
        {
        }
        public SimpleModuleFeedbackChannel(string moduleName) : base(moduleName)
        {
        }
    }
}
