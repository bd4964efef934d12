/*
 * Declares a factory that returns a message service for a requested type.
 */
using System;

namespace com.melsabex.isengard.messageprimitives.service
{
    public interface IMessageServiceFactory
    {
        IMessageService getService(System.Type clazz);
    }
}
