using System;

using com.melsabex.isengard.messageprimitives.service;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.introscope.spec.server.appmap.remotehttp
{
    /// <summary>
    /// Relays HTTP calls; each result goes to the callback instead of being returned.
    /// </summary>
    public interface RemoteHttpCallService : IMessageService
    {
      //see http://tools.ietf.org/html/rfc2616#section-9.4
         void doHead (String requestPath, MapGlue additionalHeaders, RemoteHttpCallback callback);
         /// <summary>
         /// Payloads are signed byte arrays; additionalHeaders are added to the request.
         /// </summary>
         void doGet (String requestPath, MapGlue additionalHeaders, RemoteHttpCallback callback);
         void doPost (String requestPath, sbyte [] payload, MapGlue additionalHeaders, RemoteHttpCallback callback);
         void doPut (String requestPath, sbyte [] payload,  MapGlue additionalHeaders, RemoteHttpCallback callback);
         void doPatch (String requestPath, sbyte [] payload,  MapGlue additionalHeaders, RemoteHttpCallback callback);
         void doDelete (String requestPath,  MapGlue additionalHeaders, RemoteHttpCallback callback);

       //chunked transfer encoding handling
         void prepareChunkedRequest (String method, String requestPath, MapGlue additionalHeaders, RemoteHttpCallback callback);
          /**
            * @param requestId - identifier used by the client to prepare the request
            * @param chunkNo - ordinal number of the chunk (starting from 0)
            * @param isLastChunk true if the current chunk is the last one
            * @param chunk the chunk itself
            */
         void addPayloadChunk (String requestId, Int32 chunkNo, bool isLastChunk, sbyte [] chunk, RemoteHttpCallback callback);
    }
}
