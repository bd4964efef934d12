/*
 * Declares the receiving side of an ongoing query as a callback. It receives added, removed and
 * changed data sets, a signal when the initial matches finish, and any exceptions.
 */
using System;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.isengard.messageprimitives.callback;
using com.melsabex.isengard.messageprimitives.pipe;

namespace com.melsabex.isengard.ongoingquery
{
    public interface IQueryMatch 
        : ICallback
        , IMessagePipeData
    {
        void dataAdded(CollectionGlue dataset);

        void dataRemoved(CollectionGlue dataset);

        void dataChanged(CollectionGlue dataset);

        void initialMatchesFinished();

        void noticeException(System.Exception e);
    }
}
