/*
 * Client-side base for receiving ongoing query results. Subclasses implement the IQueryMatch
 * callbacks, while this class holds a Callback that registers the object with a post office as an
 * IQueryMatch target. Only that Callback is written when the object is serialized, so the
 * receiving side gets a Callback through which a connector can reach this object. close and
 * getPostOffice both go through the same Callback.
 */
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.isengard.messageprimitives.callback;
using com.melsabex.isengard.messageprimitives.pipe;
using com.melsabex.isengard.postoffice;
using com.melsabex.util;
using System;

namespace com.melsabex.isengard.ongoingquery
{
    public abstract class AQueryNotification : IQueryMatch, ICallback,
       IMessagePipeData, ExternalizableGlue, SerializableGlue, ICloseable
    {
        private Callback fCallback;

        /// <summary>
        /// Used before readExternal. fCallback stays null until then, so getPostOffice, close and
        /// writeExternal need it read first.
        /// </summary>
        public AQueryNotification()
        {
        }
        public AQueryNotification(PostOffice po)
        {
            fCallback = new Callback(po, typeof(IQueryMatch), this);
        }

        protected internal virtual AAsyncMessagePipeEndpoint createAsyncMessagePipeEndpoint(
                                                         PostOffice postOffice)
        {
            return new AAsyncMessagePipeEndpoint(postOffice, typeof(IQueryMatch), this);
        }

        public abstract void dataChanged(CollectionGlue param1);

        public abstract void dataRemoved(CollectionGlue param1);

        public abstract void initialMatchesFinished();

        public abstract void dataAdded(CollectionGlue param1);

        public abstract void noticeException(Exception param1);
        public virtual PostOffice getPostOffice()
        {
            return fCallback.getPostOffice();
        }

        public virtual void readExternal(ObjectInputGlue in_Renamed)
        {
            // A new Callback is built and filled from the stream, replacing any earlier one.
            fCallback = new Callback();
            fCallback.readExternal(in_Renamed);
        }

        public virtual void writeExternal(ObjectOutputGlue out_Renamed)
        {
            fCallback.writeExternal(out_Renamed);
        }

        /// <summary>
        /// Empty ICloseable hook that subclasses may override.
        /// </summary>
        public virtual void closing()
        {
        }

        /// <summary>Closes this AQueryNotification instance associated with PostOffice.
        /// Any further attempts to access AQueryNotification will throw an
        /// exception.
        /// </summary>
        public virtual void close()
        {
            fCallback.close();
        }

        public virtual Callback getCallback()
        {
            return fCallback;
        }
    }
}
