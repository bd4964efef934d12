/*
 * Declares notifications for a post office being added or removed.
 */
namespace com.melsabex.isengard.postoffice
{
    public interface IPostOfficeNotification
    {
        void postOfficeAdded(PostOfficeSpecifier postOffice);

        void postOfficeRemoved(PostOfficeSpecifier postOffice);
    }
}
