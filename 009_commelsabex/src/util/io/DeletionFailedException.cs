/*
 * Defines an exception that passes a fixed "Deletion failed" text to the localizable base
 * exception together with the caller's localizable message.
 */
namespace com.melsabex.util.io
{

    using com.melsabex.util.text;

    public class DeletionFailedException : ALocalizableException
    {
        private const long serialVersionUID = -8506831066846016526L;

        private const string kDeletionFailedMessage = "Deletion failed";

        public DeletionFailedException(ILocalizableMessage message) : base(kDeletionFailedMessage, message)
        {
        }
    }
}
