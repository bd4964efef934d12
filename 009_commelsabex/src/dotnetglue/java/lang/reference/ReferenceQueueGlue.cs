/*
 * Each ReferenceGlue registers a weak handle here. Reap, called periodically by the Reaper's
 * background thread, moves every reference whose target is no longer alive into a FIFO of cleared
 * references. poll and peek return null when that FIFO is empty, while the remove overloads block
 * on fLock until reap pulses it. fLock guards every access to both collections.
 */
using System.Collections;
using System;
using System.Threading;

namespace com.melsabex.dotnetglue.java.lang.reference
{
    public partial class ReferenceQueueGlue
    {
        /// <summary>
        /// Holds WeakReferences to the ReferenceGlue objects, so registering does not keep them
        /// alive; reap drops handles whose object was collected.
        /// </summary>
        ArrayList fRegisteredReferencesList;
        Queue fClearedReferencesQueue;
        object fLock;

        public ReferenceQueueGlue()
        {
            fLock = new object();
            fRegisteredReferencesList = new ArrayList();
            fClearedReferencesQueue = new Queue();

            Reaper.getSingleton().trackQueue(this);
        }

        public ReferenceGlue poll()
        {
            lock (fLock)
            {
                return alreadySyncedPoll();
            }
        }

        public ReferenceGlue peek()
        {
            lock (fLock)
            {
                if (fClearedReferencesQueue.Count == 0)
                {
                    return null;
                }

                return (ReferenceGlue) fClearedReferencesQueue.Peek();
            }
        }

        public ReferenceGlue remove()
        {
            ReferenceGlue r = null;

            lock (fLock)
            {
                while (r == null)
                {
                    r = alreadySyncedPoll();

                    if (r == null)
                    {
                        // Wait releases fLock until reap pulses; the loop retries because another
                        // consumer may dequeue the reference first.
                        Monitor.Wait(fLock);
                    }
                }
            }

            return r;
        }

        public ReferenceGlue remove(long timeoutInMillis)
        {
            // Zero means wait with no limit, as in Java.
            if (timeoutInMillis == 0)
            {
                return remove();
            }

            ReferenceGlue r = null;

            lock (fLock)
            {
                while (r == null)
                {
                    r = alreadySyncedPoll();

                    if (r == null)
                    {
                        bool pulse = Monitor.Wait(fLock, SystemGlue.convertElapsedMillisToTimeSpan(timeoutInMillis));
                        // False means the timeout ran out without a pulse; each new wait starts
                        // the full timeout again.
                        if (!pulse)
                        {
                            return null;
                        }
                    }
                }
            }

            return r;
        }

        private ReferenceGlue alreadySyncedPoll()
        {
            if (fClearedReferencesQueue.Count == 0)
            {
                return null;
            }

            return (ReferenceGlue) fClearedReferencesQueue.Dequeue();
        }

        internal void track(ReferenceGlue r)
        {
            lock (this.fLock)
            {
                this.fRegisteredReferencesList.Add(r.getWeakHandle());
            }
        }

        internal void untrack(ReferenceGlue r)
        {
            lock (fLock)
            {
                // Emptying the handle makes the next reap drop this entry instead of enqueueing
                // it.
                r.getWeakHandle().Target = null;
            }
        }

        internal void reap()
        {
            int size;

            lock (fLock)
            {
                size = fRegisteredReferencesList.Count;
            }

            // The lock is taken again for each element so pollers can run in between. size shrinks
            // on each removal, and i moves only past live entries. For example, with [collected
            // handle, dead target, live target] and size 3, two removals at i=0 leave size 1, then
            // i becomes 1 and the loop ends.
            int i = 0;
            while (i < size)
            {
                lock (fLock)
                {
                    WeakReference wr = fRegisteredReferencesList[i] as WeakReference;

                    ReferenceGlue r = wr.Target as ReferenceGlue;

                    if (r == null)
                    {
                        fRegisteredReferencesList.RemoveAt(i);
                        size--;

                        continue;
                    }

                    if (!(r.isAlive()))
                    {
                        fRegisteredReferencesList.RemoveAt(i);
                        fClearedReferencesQueue.Enqueue(r);
                        Monitor.Pulse(fLock);
                        size--;

                        continue;
                    }

                    i++;
                }
            }
        }
    }
}
