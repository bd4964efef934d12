using System;
using com.melsabex.isengard;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.io;
using com.melsabex.isengard.postoffice;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.isengard.registry;

namespace com.melsabex.isengard.registry
{

    /**
	 * 
	 * This interface defines the registry service interface.
	 * 
	 * Note, the flush routines are asynchronous.
     * 
     */
    public interface IRegistry
    {
        /// <summary>
        /// Calls made between transactionBegin and transactionEnd form one bracketed group, so each
        /// begin should be paired with an end.
        /// </summary>
        void transactionBegin();	// bracket start
        void transactionEnd();		// bracket end

        void createRegistryEntry(String aCompletedPath, RegistryEntry aRegistryEntry);

        // this is for already created paths, used to create or replace an entry at a preexisting path
        void createRegistryAtPath(String aCompletedPath, RegistryEntry aRegistryEntry);

        /// <summary>
        /// Changes a single attribute by key, unlike the create methods, which supply a whole
        /// RegistryEntry.
        /// </summary>
        void updateRegistryEntry(String aCompletedPath, String anAttributeKey, String anAttributeValue);

        void deleteRegistryEntry(String aCompletedPath);
        void flushRegistry();
        void flushRegistry(IMessageSink messageSender);
        void flushRegistry(IMessageSink messageSender, bool lockRegistry);

        RegistryEntry getRegistryEntry(String aCompletedPath);
        ArrayListGlue querySubTree(String aPath);
    }

    public interface IRegistryService { }

    /// <summary>
    /// Holds the interface version, 1, outside the interface, which declares only methods.
    /// </summary>
    public struct IRegistryService_Fields
    {
        public readonly static int kInterfaceVersion = 1;
    }
}
