/*
 * Turns a subclass's per-scan reports of named string resources into add, modify and delete events
 * for a listener. It compares each report with the listener's cache and with the names seen in the
 * previous scan. init must run first: it stores the listener and seeds the previous-scan list from
 * the cache keys. During a scan, handContent raises an event for a new or changed value and
 * records the name in a sorted list; reportEndOfScan then raises deletions for names not seen and
 * rotates the lists. A RestartCollectionException from the listener clears the current scan and is
 * rethrown as a RestartScanException.
 */
using System.Collections;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.rave.agent.cache;
using com.melsabex.rave.agent.ds.exception;
using com.melsabex.rave.spec;
using com.melsabex.util.feedback;
using System;

namespace com.melsabex.rave.agent.ds
{
    public abstract class ASimpleDataSource : IDataSource
    {

        /// <summary>
        /// Names handed in so far in the current scan, kept in ascending order so handContent can
        /// binary-search it for duplicates.
        /// </summary>
        private ListGlue contentList;
        /// <summary>
        /// Names from the previous scan, or the cache keys at init; whatever remains after this
        /// scan's names are removed is reported as deleted.
        /// </summary>
        private ListGlue prevContentList;
        private IDataSourceListener listener;

        /// <summary>
    /// A simple constructor for child classes that do not have a default constructor.
    /// </summary>
    protected internal ASimpleDataSource()
        {
        }


        /// <see cref="IDataSource.init(com.melsabex.rave.agent.ds.IDataSourceListener)"></see>
  public virtual void init(IDataSourceListener listener)
        {
            this.listener = listener;
            contentList = new ArrayListGlue();

            // Seeding from the cache keys means the first scan reports a deletion for any cached
            // name the source no longer hands in.
            prevContentList = new ArrayListGlue(((CollectionGlue)listener.getCache().keySet()).size());
            IteratorGlue prevContentIterator = ((CollectionGlue)listener.getCache().keySet()).iterator();
      while (prevContentIterator.hasNext())
      {
        ((CollectionGlue)prevContentList).add(prevContentIterator.next());
            }
        }

        protected internal IModuleFeedbackChannel getFeedback()
        {
            return listener.getFeedback();
        }

        /// <summary>
    /// This is the main method child classes will call to handle collected content.
    /// </summary>
  /// <param name="resourceName"></param>
    /// <param name="resourceValue"></param>
    /// <exception cref="DataSourceRuntimeException" />
    /// <exception cref="RestartScanException" />
    /// <exception cref="RestartCollectionException" />
  /// <exception cref="UnknownResultClaimedException" />
      protected internal void handContent(String resourceName, string resourceValue)
        {
            ArrayList contentNames = new ArrayList();
            for (int i = 0; i < ((CollectionGlue)contentList).size(); i++)
            {
                contentNames.Add(contentList.getValue(i));
            }
            // Gives the index when the name is found, otherwise the bitwise complement of its
            // insertion point, which the insert at the end of this method reuses.
            int searchResult = contentNames.BinarySearch(resourceName);


            //Check we haven't already reported this resource in the current scan
            if (searchResult >= 0)
            {
                throw new DataSourceRuntimeException("Reporting the same resource name in the same scan is not supported. Duplicate data point: " + resourceName);
            }

            IRaveContentCache cache = listener.getCache();
            object cachedResult = cache.get_Renamed(resourceName);

            try
            {
                long detectionTime = SystemGlue.currentTimeMillis();
                // No cached value means an addition and a differing value means a modification; an
                // equal value raises no event, but the name is still recorded for this scan.
                if (cachedResult == null)
                {
                    listener.contentChangeEvent(AgentPropertyChangeEvent.getAgentPropertyAdditionEvent(resourceName, resourceValue, listener.getDSInstance(), detectionTime));
                }
                else if (!cachedResult.Equals(resourceValue))
        {
                    listener.contentChangeEvent(AgentPropertyChangeEvent.getAgentPropertyModificationEvent(resourceName, resourceValue, listener.getDSInstance(), detectionTime));
                }
            }
            catch (RestartCollectionException e)
            {
                // The name is not recorded here, because the exception leaves the method before
                // the insert.
                restartCollection();
                throw new RestartScanException(e.Message);
            }

            // For a miss, -searchResult - 1 is the insertion point: with [a, c] and name b, the
            // search returns -2, giving index 1 and [a, b, c].
            contentList.add(-searchResult - 1, resourceName);
        }

        /// <summary>
        /// This is the main method child classes will call to indicate the end of scan and report removed resources.
        /// 
        /// </summary>
      /// <exception cref="DataSourceRuntimeException" />
    /// <exception cref="RestartCollectionException" />
    /// <exception cref="RestartScanException" />
    protected internal void reportEndOfScan()
        {

            // now look in old list for stuff that disappeared
            ((CollectionGlue)prevContentList).remove(contentList);
            ((CollectionGlue)prevContentList).removeAll(contentList);

            try
            {
                // Names left in this list were seen before but not in this scan.
                IteratorGlue deletedIterator = ((CollectionGlue)prevContentList).iterator();
        while (deletedIterator.hasNext())
        {
          string deletedResourceId = (string)deletedIterator.next();
                    listener.contentChangeEvent(AgentPropertyChangeEvent.getAgentPropertyDeletionEvent(deletedResourceId, listener.getDSInstance(), SystemGlue.currentTimeMillis()));
                }

                listener.endOfScan();

            }
            catch (RestartCollectionException e)
            {
                restartCollection();
                throw new RestartScanException(e.Message);
            }
            // This scan's names become the baseline that the next scan's deletions are checked
            // against.
            prevContentList = contentList;
            contentList = new ArrayListGlue();
        }

        public void requestScanRestart()
        {
            try
            {
                listener.requestScanRestart();
            }
            catch (RestartCollectionException e)
            {
                restartCollection();
                throw new RestartScanException(e.Message);
            }
        }

        /// <summary>
        /// Only the current scan's names are dropped; the previous-scan list stays as the baseline.
        /// </summary>
        public void restartScan()
        {
            ((CollectionGlue)contentList).clear();
            listener.restartScan();
        }

        public void restartCollection()
        {
            ((CollectionGlue)contentList).clear();
            listener.restartCollection();
        }

        public virtual string getTaskName()
        {
            return "Main collection for " + GetType().FullName +
                          "; Instance: " + listener.getDSInstance();
        }

        protected internal IDataSourceInstance getDSInstance()
        {
            return listener.getDSInstance();
        }
    }
}
