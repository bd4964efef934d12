/*
 * Declares notifications for an unrecoverable exception and for shutting the server down.
 */
using System;

namespace com.melsabex.isengard.postoffice
{
    public interface IApplicationNotification
    {
        void reportUnrecoverableException(System.Exception t);

        void shutdownServer();
    }
}
