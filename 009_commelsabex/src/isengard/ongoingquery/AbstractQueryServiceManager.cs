/*
 * Keeps a registry of ongoing queries keyed by QueryID and pushes match updates to each query's
 * client. addOngoingQuery2 registers a query under the read state lock, then sends its initial
 * matches followed by initialMatchesFinished. Later, stateAdded, stateRemoved and stateChanged ask
 * every registered query which of the given state objects match, and hand any non-empty result to
 * runNotification as a NotifyAdded, NotifyRemoved or NotifyChanged runnable. Subclasses supply the
 * map, the read/write lock and the way runnables are run. A query leaves the registry through
 * removeOngoingQuery, either directly or when its callback connector reports closing.
 */
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.isengard.postoffice;
using com.melsabex.util.exception;
using System;
using System.Threading;

namespace com.melsabex.isengard.ongoingquery
{
    public abstract class AbstractQueryServiceManager
    {
        /// <summary>
        /// Post office handed to each new OngoingQuery so it can build its notification connector.
        /// </summary>
        private PostOffice po;
        /// <summary>
        /// Last QueryID value issued. Only getNewID changes it, so the first query gets 1.
        /// </summary>
        private int id;

        protected internal AbstractQueryServiceManager(PostOffice po)
        {
            this.po = po;
        }

        /// <summary>
        /// Runs one notification runnable; subclasses decide which thread it runs on.
        /// </summary>
        protected internal abstract void runNotification(RunnableGlue command);

        /// <summary>Gets the queries hashtable. Implementations need to
        /// synchronize the returned instance on their own.
        /// </summary>
        protected internal abstract MapGlue getQueries();

        /// <summary>Acquires the server level read/write state lock. Required for
        /// query operations that need to read the server level state, like
        /// executing a query or notifying listeners status updates.
        /// </summary>
        public abstract void acquireReadStateLock();

        /// <summary>Releases the server level read/write state lock.</summary>
        public abstract void releaseReadStateLock();

        /// <summary>Acquires the server level read/write state lock. Required for
        /// methods that change server level state, like adding or removing
        /// status.
        /// </summary>
        public abstract void acquireWriteStateLock();

        /// <summary>Releases the server level read/write state lock.</summary>
        public abstract void releaseWriteStateLock();

        /// <summary>Adds a new query to the service manager with its notification
        /// 	/ match interface. Do not call this method after sending the query
        /// 	notification to the client.
        /// 	</summary>
        /// <returns> a QueryID that the service manager can use to identify
        /// 	the query when notifying it or when the client disconnects.
        /// 	</returns>
        public virtual QueryID addOngoingQuery(IQueriable query, 
                                               AQueryNotification notification)
        {
            // The OngoingQuery constructor assigns the ID and registers the query before its
            // connector exists; addOngoingQuery2 holds the read lock meanwhile.
            return addOngoingQuery2(query, notification);
        }

        /// <summary>
        /// Returns the ID that OngoingQuery drew from getNewID. An EndpointNotFoundException from
        /// building the connector propagates after the lock is released, with the query already
        /// unregistered and no notification sent.
        /// </summary>
        public virtual QueryID addOngoingQuery2(IQueriable query, 
                                                AQueryNotification notification)
        {
            AbstractQueryServiceManager.OngoingQuery newOngoingQuery = null;
            CollectionGlue initialMatches;

            try
            {
                // The read lock is held while the query is created and registered, so no writer
                // runs in between.
                acquireReadStateLock();

            }
            catch (ThreadInterruptedException e)
            {
                // An interrupt while waiting for the lock becomes UnexpectedExceptionError;
                // nothing has been registered at this point.
                throw new UnexpectedExceptionError(e);
            }
            try
            {
                newOngoingQuery =
                    new AbstractQueryServiceManager.OngoingQuery(this, po, notification,
                                                                 query);
            }
            finally
            {
                // Released in finally so a failing OngoingQuery constructor cannot leave the read
                // lock held.
                releaseReadStateLock();
            }

            // Initial matches are taken after the lock is released and sent with
            // initialMatchesFinished set. The client therefore gets dataAdded (when there are
            // matches) and then initialMatchesFinished.
            initialMatches = query.matchState();
            runNotification(new AbstractQueryServiceManager.NotifyAdded
                 (this, newOngoingQuery, initialMatches, true));
            return newOngoingQuery.getQueryID();
        }
        /// <summary>
        /// Increments under a lock on this manager so concurrent registrations get distinct IDs;
        /// after IDs 1 and 2, the next call returns 3.
        /// </summary>
        private QueryID getNewID()
        {
            lock (this)
            {
                return new QueryID(++id);
            }
        }

        private void registerOngoingQuery(AbstractQueryServiceManager.OngoingQuery
                                          ongoingQuery)
        {
            // Keyed by QueryID, whose Equals and GetHashCode use only the int value. Any QueryID
            // with the same number finds this entry.
            getQueries().put(ongoingQuery.getQueryID(), ongoingQuery);
        }

        public virtual void removeOngoingQuery(QueryID queryID)
        {
            try
            {
                acquireReadStateLock();
            }
            catch (ThreadInterruptedException)
            {
                // If interrupted while waiting, the query stays registered and the caller gets no
                // error.
                return;
            }
            try
            {
                getQueries().remove(queryID);
            }
            finally
            {
                releaseReadStateLock();
            }
        }

        public virtual int getNumQueries()
        {
            // Reads the map size without taking the state lock.
            return getQueries().size();
        }

        public virtual void stateAdded(Object[] stateData)
        {
            // An empty array sends nothing and does not touch the queries.
            if (stateData.Length == 0)
            {
                return;
            }
            IteratorGlue iter = getQueries().values().iterator();
            while (iter.hasNext())
            {
                AbstractQueryServiceManager.OngoingQuery ongoingQuery = 
                                     (AbstractQueryServiceManager.OngoingQuery)
                                                                      iter.next();
                // Each query filters the new state itself; queries with no match get no runnable.
                CollectionGlue matches = ongoingQuery.getQuery().matchAddedState(stateData);
                if (!matches.isEmpty())
                {
                    // false marks an update, so NotifyAdded sends only dataAdded and not
                    // initialMatchesFinished.
                    runNotification(new AbstractQueryServiceManager.NotifyAdded
                                    (this, ongoingQuery, matches, false));
                }
            }
        }

        public virtual void stateRemoved(Object[] stateData)
        {
            if (stateData.Length == 0)
            {
                return;
            }
            IteratorGlue iter = getQueries().values().iterator();
            while (iter.hasNext())
            {
                AbstractQueryServiceManager.OngoingQuery ongoingQuery = 
                                     (AbstractQueryServiceManager.OngoingQuery)
                                                                      iter.next();
                CollectionGlue matches = ongoingQuery.getQuery().matchRemovedState(stateData);
                if (!matches.isEmpty())
                {
                    // After the removed matches are reported, the query's whole current match set
                    // is computed and sent straight to the match interface as dataAdded, outside
                    // runNotification. A ConnectionException there is ignored so the loop
                    // continues with the next query.
                    runNotification(new AbstractQueryServiceManager.NotifyRemoved
                                    (this, ongoingQuery, matches));
                    CollectionGlue matches2 = 
                       ongoingQuery.getQuery().matchState();
                    if (!matches2.isEmpty())
                    {
                        try
                        {
                            ongoingQuery.getMatchInterface().dataAdded(matches2);
                        }
                        catch (com.melsabex.isengard.messageprimitives.ConnectionException)
                        {
                            /* connection might have closed */
                        }
                    }
                }
            }
        }

        public virtual void stateChanged(Object[] stateData)
        {
            if (stateData.Length == 0)
            {
                return;
            }
            IteratorGlue iter = getQueries().values().iterator();
            while (iter.hasNext())
            {
                AbstractQueryServiceManager.OngoingQuery ongoingQuery = 
                                               (AbstractQueryServiceManager.OngoingQuery)
                                                                      iter.next();
                // Only queries whose changed-state matches are non-empty receive dataChanged.
                CollectionGlue matches = ongoingQuery.getQuery().matchChangedState(stateData);
                if (!matches.isEmpty())
                {
                    runNotification(new AbstractQueryServiceManager.NotifyChanged
                                    (this, ongoingQuery, matches));
                }
            }
        }
        /// <summary>
        /// Called from OngoingQuery.closing when the query's connector closes, so that client's
        /// query leaves the registry.
        /// </summary>
        private void closeQuery(AbstractQueryServiceManager.OngoingQuery query)
        {
            removeOngoingQuery(query.getQueryID());
        }
        /// <summary>
        /// One registered query: its ID, its IQueriable, and the connector through which its
        /// client's IQueryMatch is reached. It also acts as the close notification handed to that
        /// connector.
        /// </summary>
        protected internal sealed class OngoingQuery : 
         com.melsabex.isengard.messageprimitives.callback.ICallbackConnectorCloseNotification
        {
            private void InitBlock(AbstractQueryServiceManager enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }
            private AbstractQueryServiceManager enclosingInstance;
            public AbstractQueryServiceManager Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }

            }
            private QueryID queryID;
            private IQueriable query;
            private QueryNotificationConnector connector;

            public OngoingQuery(AbstractQueryServiceManager enclosingInstance, PostOffice po, 
                                AQueryNotification notification,
                                IQueriable query)
            {
                InitBlock(enclosingInstance);
                // The ID is drawn and the query is put in the map before the connector is created,
                // so connector is null until the constructor finishes.
                this.queryID = Enclosing_Instance.getNewID();
                this.query = query;

                Enclosing_Instance.registerOngoingQuery(this);
                try
                {
                    this.connector = new QueryNotificationConnector(po, notification, this );
                }
                catch (com.melsabex.isengard.messageprimitives.pipe.EndpointNotFoundException e)
                {
                    // Undoes the registration before rethrowing, so a failed connector leaves no
                    // entry in the map.
                    Enclosing_Instance.removeOngoingQuery(queryID);
                    throw e;
                }
            }
            public void close()
            {
                // Only closes the connector; this method does not itself remove the query from the
                // map.
                connector.close();

            }
            public IQueriable getQuery()
            {
                return query;
            }

            public QueryID getQueryID()
            {
                return queryID;
            }

            public void closing(com.melsabex.isengard.messageprimitives.callback.CallbackConnector which)
            {
                Enclosing_Instance.closeQuery(this);

            }
            public IQueryMatch getMatchInterface()
            {
                // Casts the connector's interface to IQueryMatch; every notification runnable
                // reaches the client through this.
                return (IQueryMatch)connector.getInterface();
            }
        }
        /// <summary>
        /// Runnable that sends added matches and, for a newly registered query, the end of the
        /// initial matches.
        /// </summary>
        private class NotifyAdded : RunnableGlue
        {
            private void InitBlock(AbstractQueryServiceManager enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }
            private AbstractQueryServiceManager enclosingInstance;
            public AbstractQueryServiceManager Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }

            }
            private AbstractQueryServiceManager.OngoingQuery notify;
            private CollectionGlue state;
            private bool initialMatchesFinished;

            public NotifyAdded(AbstractQueryServiceManager enclosingInstance, 
                                AbstractQueryServiceManager.OngoingQuery notify,
                               CollectionGlue state, 
                               bool initialMatchesFinished)
            {
                InitBlock(enclosingInstance);
                this.notify = notify;
                this.state = state;
                this.initialMatchesFinished = initialMatchesFinished;
            }

            public virtual void run()
            {
                try
                {
                    // Empty state skips dataAdded, but with initialMatchesFinished true the client
                    // still hears initialMatchesFinished. A new query with no matches therefore
                    // gets just that one call.
                    if (!state.isEmpty())
                    {
                        
                        notify.getMatchInterface().dataAdded(state);
                    }
                    if (initialMatchesFinished)
                    {
                        notify.getMatchInterface().initialMatchesFinished();
                    }
                }
                catch (com.melsabex.isengard.messageprimitives.ConnectionException)
                {
                    /* The client may have closed for some reason during the
                    notification process or the transport broke.
                    */
                }
            }
        }

        /// <summary>
        /// Runnable that sends one dataChanged call with the changed matches; connection failures
        /// are ignored.
        /// </summary>
        private class NotifyChanged : RunnableGlue
        {
            private void InitBlock(AbstractQueryServiceManager enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }
            private AbstractQueryServiceManager enclosingInstance;
            public AbstractQueryServiceManager Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }

            }
            private AbstractQueryServiceManager.OngoingQuery notify;
            private CollectionGlue state;

            public NotifyChanged(AbstractQueryServiceManager enclosingInstance,
                                 AbstractQueryServiceManager.OngoingQuery notify,
                                 CollectionGlue state)
            {
                InitBlock(enclosingInstance);
                this.notify = notify;
                this.state = state;
            }
            
            public virtual void run()
            {
                try
                {
                    notify.getMatchInterface().dataChanged(state);
                }
                catch (com.melsabex.isengard.messageprimitives.ConnectionException)
                {
                    /* The client may have closed for some reason during the
                    notification process or the transport broke.
                    */
                }
            }
        }

       /// <summary>
       /// Runnable that sends one dataRemoved call with the removed matches; connection failures
       /// are ignored as in NotifyChanged.
       /// </summary>
       private class NotifyRemoved : RunnableGlue
        {
            private void InitBlock(AbstractQueryServiceManager enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }
            private AbstractQueryServiceManager enclosingInstance;
            public AbstractQueryServiceManager Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }

            }
            private AbstractQueryServiceManager.OngoingQuery notify;
            private CollectionGlue state;

            public NotifyRemoved(AbstractQueryServiceManager enclosingInstance,
                                 AbstractQueryServiceManager.OngoingQuery notify,
                                 CollectionGlue state)
            {
                InitBlock(enclosingInstance);
                this.notify = notify;
                this.state = state;
            }
            public virtual void run()
            {
                try
                {
                    notify.getMatchInterface().dataRemoved(state);
                }
                catch (com.melsabex.isengard.messageprimitives.ConnectionException)
                {
                    /* The client may have closed for some reason during the
                    notification process or the transport broke.
                    */
                }
            }
        }
    }
}
