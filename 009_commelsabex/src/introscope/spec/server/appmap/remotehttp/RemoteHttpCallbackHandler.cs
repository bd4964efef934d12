using System;

using com.melsabex.isengard.messageprimitives.callback;
using com.melsabex.isengard.messageprimitives.pipe;

namespace com.melsabex.introscope.spec.server.appmap.remotehttp
{
    /// <summary>
    /// Receives exactly one of a response or an exception for each relayed call.
    /// </summary>
    public interface RemoteHttpCallbackHandler : ICallback, IMessagePipeData
    {
    	// This method is called when the response comes..
    	void handleResponse(RemoteHttpResponse response);
    	void handleException(Exception exception);
    }
}
