using com.melsabex.dotnetglue.java.util;
using System;
using System.Collections;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using System.Xml.Serialization;

namespace com.melsabex.dotnetglue.java.lang
{
    public partial class ThreadGroupGlue
    {
        const int DEFAULT_HIGH_WATER_MARK = 128;
        static ThreadGroupGlue sDummyEverythingGroup = new ThreadGroupGlue();

        int fThreadListHighWaterMark;
        ArrayList fThreadList;
        String fName;

        public ThreadGroupGlue()
        {
            this.fThreadListHighWaterMark = ThreadGroupGlue.DEFAULT_HIGH_WATER_MARK;
            this.fThreadList = new ArrayList();
        }

        /**
         * @param name A <b>hint</b> -- we will not try to guarantee that your ThreadGroup is uniquely named
         * nor will we try to ensure the namespace[ ThreadGroup ] == namespace[ Thread ] !!
         * Still, one can solve this problem -- e.g. by placing all ThreadGroups in a higher level
         * ThreadGroup.
         */
        public ThreadGroupGlue(String name)
        {
            this.fThreadListHighWaterMark = ThreadGroupGlue.DEFAULT_HIGH_WATER_MARK;
            this.fThreadList = new ArrayList();
            this.fName = name;
        }

        /// <summary>
        /// Entries are weak, so a finished thread can be collected while still listed. Dead entries
        /// are only pruned when the count passes the high-water mark, which keeps most adds cheap.
        /// </summary>
        public void add(WeakReference wr)
        {
            lock (fThreadList)
            {
                fThreadList.Add(wr);

                if (fThreadList.Count > this.fThreadListHighWaterMark)
                {
                    {
                        int c = 0;
                        while (c < fThreadList.Count)
                        {
                            if (!((WeakReference)fThreadList[c]).IsAlive)
                                fThreadList.RemoveAt(c);
                            else
                                c++;
                        }
                    }
                    // There may be many "hanging" ThreadGroups with each having a corresponding "hanging" thread. In this case,
                    // we don't want to drop our high water mark down low enough to cause an O(n) search on all of them...
                    this.fThreadListHighWaterMark = Math.Max(ThreadGroupGlue.DEFAULT_HIGH_WATER_MARK, fThreadList.Count * 2);
                } // end-if(fThreadList.Count > this.fThreadListHighWaterMark)
            } // end-lock(fThreadList)
        } // end add()

        public static ThreadGroupGlue getDummyEverythingGroup()
        {
            return sDummyEverythingGroup;
        }

        public String getName()
        {
            return fName;
        }

        /**
        * Set all the threads to daemon or not-daemon.
        *
        * @param true if all the Threads in the ThreadGroup should be set to demonic,
        *        false if not.
        */
        public void setDaemon(Boolean newvalue)
        {
            // The target is read once, so a thread collected meanwhile is skipped.
            lock (fThreadList)
            {
                foreach (WeakReference wr in fThreadList)
                {
                    ThreadGlue t = (ThreadGlue)wr.Target;
                    if (t != null)
                        t.setDaemon(newvalue);
                }
            }
        }

        /**
         * @return number of Thread threads belonging to this Thread group.
         */
        public int activeCount()
        {
            int found = 0;
            lock (fThreadList)
            {
                foreach (WeakReference wr in fThreadList)
                {
                    if (wr.IsAlive)
                        found++;
                }
            }
            return found;
        }

        /**
         * @param threadList pointer to the array/vector where we'll stash the results
         * @return number of Thread threads stuck in that array/vector. may be less
         * than the size allocated, and any numbers beyond the return value should be ignored
         * since the threads ending at that point may have changed und might return
         * garbage.
         */
        public int enumerate(ThreadGlue[] threadList)
        {
            int found = 0;
            lock (fThreadList)
            {
                foreach (WeakReference wr in fThreadList)
                {
                    if (found >= threadList.Length)
                        break;
                    ThreadGlue t = (ThreadGlue)wr.Target;
                    if (t != null)
                    {
                        threadList[found] = t;
                        found++;
                    }
                }
            }
            return found;
        }
    }
}
