/*
 * One traced transaction instance: its element, its starting instance, its duration, its stack
 * data, and an error with its message.
 */
using System;

namespace com.melsabex.introscope.agent.trace.cas
{
    public interface ITransactionInstance
    {
        ITransactionElement getTransactionElement();
        ITransactionInstance getStartInstance();
        long getDuration();
        IStackElement getData();

        Exception getError();

        String getErrorMessage();
    }
}
