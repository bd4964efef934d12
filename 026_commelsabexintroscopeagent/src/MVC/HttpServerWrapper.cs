/*
 * Implements IHttpServerWrapper with a MachineName that is always null.
 */
using com.melsabex.introscope.agent.trace.asp;
using Microsoft.AspNetCore.Hosting;
using System;

namespace com.melsabex.introscope.agent.MVC
{
    public class HttpServerWrapper : IHttpServerWrapper
    {
        public String MachineName
        {
            get
            {
                return null;
            }
        }
    }
}
