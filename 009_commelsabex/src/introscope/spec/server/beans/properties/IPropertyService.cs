using com.melsabex.dotnetglue.java.io;
using com.melsabex.introscope.spec.server.api;
using com.melsabex.isengard.messageprimitives.service;

namespace com.melsabex.introscope.spec.server.beans.properties
{
    /// <summary>
    /// The async lookup reports through the notification as the server finds matches, while
    /// getProperties returns everything in one array. The one-argument getProperty returns null for
    /// a missing property, and the two-argument form takes the caller's default instead.
    /// </summary>
    public interface IPropertyService : IMessageService
    {
        /// <summary>
        /// Return the properties that match a specifier.
        /// The properties are returned in a PropertyNotification using the notification
        /// method of the PropertyNotification. Notifications are given as soon as the
        /// server finds properties.
        /// </summary>
        void getPropertiesAsync(IPropertySpecifier specifier, PropertyNotification notification);

        /// <summary>Synchronous version of getPropertiesAsync. Doesn't require a callback.</summary>
        PropertyEvent[] getProperties(IPropertySpecifier specifier);

        /// <summary>Get the number of ongoing matchers, for diagnostic purposes.</summary>
        int getNumberOfOngoingMatchers();

        /// <summary>
        /// Get the value of a specific property.
        /// Should NOT be used by Agents for logging purposes.
        /// </summary>
        string getProperty(string propertyName, string defaultValue);

        /// <summary>Get the value of a specific property. Returns null if the property doesn't exist.</summary>
        string getProperty(string propertyName);

        /// <summary>
        /// Get the installation root directory for this process.
        /// </summary>
        FileGlue getInstallationRootDirectory();
    }
}
