/*
 * Wraps a framework object and exposes it without its type.
 */
using System;
namespace com.melsabex.introscope.agent.trace.facade
{
    public interface IFrameworkFacade
    {
        Object FrameworkObject
        {
            get;
        }

    }
}
