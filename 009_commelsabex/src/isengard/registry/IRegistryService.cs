/*
 * Declares the registry message service, which stores entries under directory paths, lists
 * subdirectories, and answers one-off or ongoing string queries.
 */
using com.melsabex.isengard.messageprimitives.service;
using com.melsabex.isengard.ongoingquery;
using com.melsabex.isengard.postoffice;
using com.melsabex.isengard.util.tree;

namespace com.melsabex.isengard.registry
{
    public interface IRegistryService : IMessageService
    {
        DirectoryPathAndEntry[] queryEntries(string query);

        /// <summary>
        /// Registers a query together with a notification object, whereas queryEntries returns its
        /// results directly.
        /// </summary>
        void registerOngoingQuery(string query, AQueryNotification notification);

        void addEntry(PostOfficeSpecifier postOffice, DirectoryPath path, RegistryEntry entry);

        RegistryEntry getEntry(DirectoryPath path);

        void deleteEntry(DirectoryPath path);

        string[] getSubDirectories(DirectoryPath path);
    }
}
