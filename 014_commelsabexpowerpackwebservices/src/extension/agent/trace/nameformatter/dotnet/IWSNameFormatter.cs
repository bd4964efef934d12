/*
 * A name formatter that also gives the web-service namespace and operation name for an invocation.
 */
using System;
using com.melsabex.introscope.agent.trace;

namespace com.melsabex.powerpack.webservices.extension.agent.trace.nameformatter.dotnet
{
    public interface IWSNameFormatter : INameFormatter
    {
        String getNamespace(InvocationData data);

        String getOperationName(InvocationData data);
    }
}
