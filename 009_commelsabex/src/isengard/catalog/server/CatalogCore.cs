/*
 * Keeps the catalog as a directory tree keyed by bean instance name and keeps the containers in
 * step with it. Adding inserts a CatalogEntry with a rising startup order, then asks the bean's
 * container, through its control service, to add the bean, and undoes the insert if activation
 * fails. Removing deletes the entry from the tree first and then tells the container. Queries read
 * only the tree, updates are forwarded to the container, and passivation removes every bean newest
 * first before clearing the tree. No method here takes a lock, and CatalogBean serializes the
 * calls.
 */
using System;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.isengard.container;
using com.melsabex.isengard.container.beans;
using com.melsabex.isengard.messageprimitives;
using com.melsabex.isengard.postoffice;
using com.melsabex.isengard.util.tree;
using com.melsabex.util.feedback;
using com.melsabex.wilyassert;

namespace com.melsabex.isengard.catalog.server
{
	class CatalogCore
	{
		/// <summary>
		/// Tree entry that pairs a bean descriptor with the position in which it was added.
		/// </summary>
		internal class CatalogEntry : DirectoryEntry, ExternalizableGlue, SerializableGlue
		{
			private const long serialVersionUID = 7689789411182596125L;

			public CatalogEntry(IsengardBeanDescriptor bean, int startupOrder)
			{
			  fBean = bean;
			  fStartupOrder = startupOrder;
			}

			public virtual IsengardBeanDescriptor getBean()
			{
			  return fBean;
			}
    
			public virtual void  writeExternal(ObjectOutputGlue out_Renamed)
			{
			}
    
			public virtual void  readExternal(ObjectInputGlue in_Renamed)
			{
			}
    
			private IsengardBeanDescriptor fBean;
			/// <summary>
			/// Public so that the comparator can read it. It is assigned from fOrder when the entry
			/// is inserted.
			/// </summary>
			public int fStartupOrder;
		}

		private class CatalogEntryComparator : System.Collections.IComparer
		{
			private CatalogCore enclosingInstance;

			public CatalogEntryComparator(CatalogCore enclosingInstance)
			{
			  this.enclosingInstance = enclosingInstance;
			}

			public CatalogCore Enclosing_Instance
			{
			  get
			  {
			    return enclosingInstance;
			  }
			}

			public virtual int Compare(System.Object o1, System.Object o2)
			{
			  CatalogCore.CatalogEntry first = (CatalogCore.CatalogEntry) o1;
			  CatalogCore.CatalogEntry second = (CatalogCore.CatalogEntry) o2;
			  // Sorts by startup order, highest first: entries with orders 0, 1 and 2 sort as 2,
			  // 1, 0, so the most recently added bean comes first.
			  return second.fStartupOrder - first.fStartupOrder;
			}
		}
        
		private DirectoryTreeNode fRootNode;
		private IModuleFeedbackChannel fFeedback;
		private PostOffice fPostOffice;
		/// <summary>
		/// Incremented on every add attempt, including one that later fails, so the orders can have
		/// gaps. Only their relative order matters.
		/// </summary>
		private int fOrder;
        
		private static Module sModule = new Module("CatalogCore");
		private static readonly IsengardBeanDescriptor[] kNoResults = new IsengardBeanDescriptor[0];
        
		internal CatalogCore(PostOffice po, IModuleFeedbackChannel feedback)
		{
		    fFeedback = feedback;
		    fPostOffice = po;
		    Assertion.melsabexAssert(fPostOffice != null);
		    // Root node with an empty name. Instance names are resolved as paths below it.
		    fRootNode = new DirectoryTreeNode(null, "", null);
		}

        private void addBeanToCatalogAndCore(IsengardBeanDescriptor bean)
		{
			if (fFeedback.isTraceEnabled(sModule))
			{
				fFeedback.trace(sModule, "Catalog: Adding bean - " + bean.getInstanceName());
			}            

		    DirectoryPath dirPath = new DirectoryPath(bean.getInstanceName());
		    // The post-increment gives this entry the current value and the next bean the one
		    // after it.
		    CatalogCore.CatalogEntry catalogEntry = new CatalogCore.CatalogEntry(bean, fOrder++);
		    fRootNode.addIfNotExists(new DirectoryPathTokenizer(dirPath), catalogEntry);
		
		    String containerName = bean.getContainerName();
            try
		    {
    		    IContainerControlService controlService = BeanContainerCore.getContainerControlService(fPostOffice, containerName);
		        controlService.addBean(bean);
		    }
            catch (ConnectionException) { 
		        // Both failure paths delete the entry again, so the tree does not keep a bean that
		        // its container refused or could not be reached for.
		        fRootNode.deleteEntry(new DirectoryPathTokenizer(dirPath));
		        // The ConnectionException is replaced by a BeanActivationException with a fixed
		        // message.
		        throw new BeanActivationException("The connection to the remote node was lost and the bean was not activated");
		    }        
		    catch (BeanActivationException e) { 
		        fRootNode.deleteEntry(new DirectoryPathTokenizer(dirPath));
		        throw e;
		    }
		}
		
		internal virtual CatalogCore.CatalogEntry removeBeanFromCore(String beanName)
		{
		    // The tree entry is removed before the container is contacted, so the catalog drops
		    // the bean even if the container cannot be reached.
		    CatalogCore.CatalogEntry entry = (CatalogCore.CatalogEntry) fRootNode.deleteEntry(new DirectoryPathTokenizer(beanName));
		
		    // Once we delete the bean, remove it from the container...
		    if (entry == null)
		    {
		        throw new EntryNotFoundException("There was no entry found for: " + beanName);
		    }
		
		    String containerName = entry.getBean().getContainerName();
		
		    // This is explicitly ignoring the exception, because the container doesn't need to exist.
		    try
		    {
		        IContainerControlService controlService = BeanContainerCore.getContainerControlService(fPostOffice, containerName);
		        controlService.removeBean(entry.getBean());
		    }
		    catch(ConnectionException) {
		    }
		
		    return entry;
		}

		internal virtual void  removeBeans(System.String[] beans)
		{
			try
			{
			  // Stops at the first failing name. For ["a", "b", "c"] with "b" missing, "a" is
			  // removed, the EntryNotFoundException for "b" propagates and "c" is left alone.
			  for (int i = 0; i < beans.Length; i++)
			  {
			    removeBeanFromCore(beans[i]);
			  }
			}
			catch (InvalidPathException e)
			{
			  throw new CatalogException(e);
			}
		}

    internal virtual void addBean(IsengardBeanDescriptor bean)
		{
			try
			{
			  // Path errors are wrapped in CatalogException; other failures, such as
			  // BeanActivationException, propagate unchanged.
			  addBeanToCatalogAndCore(bean);
			}
			catch (InvalidPathException e)
			{
			  throw new CatalogException(e);
			}
		}

		internal virtual IsengardBeanDescriptor[] queryBeans(System.String query)
		{
			DirectoryPath dirPath = new DirectoryPath(query);
			ListGlue matches = new ArrayListGlue();
			
			try
			{
                    // An entry stored exactly at the query path is added first, ahead of the
                    // entries below it.
                    if(fRootNode.hasEntry(new DirectoryPathTokenizer(dirPath))) {
						CatalogEntry ce = (CatalogEntry) fRootNode.getEntry(new DirectoryPathTokenizer(dirPath));
						matches.add(ce.getBean());
					}
			}
			catch (Exception e)
			{
				// Any failure of the exact lookup, including an invalid path, is reported as an
				// ArgumentException that contains the query text.
				throw new ArgumentException("The query [" + query + "] caused an unexpected error: " + e);
			}
			
			try
			{
                    // Next, every entry beneath the query path, as reported by the sub-directory
                    // iterator, is appended.
                    IteratorGlue iter = fRootNode.getSubDirectoryIterator(new DirectoryPathTokenizer(dirPath));
						while (iter.hasNext())
						{
							DirectoryPathAndEntry pair = (DirectoryPathAndEntry) iter.next();
							IsengardBeanDescriptor bean = ((CatalogCore.CatalogEntry)pair.getEntry()).getBean();
							matches.add(bean);
						}
			}
			catch (InvalidPathException)
			{
				// If there are no matches just treat the result set as empty result set since this is OK
			}
			
			// kNoResults supplies the element type for the typed result array.
			return (IsengardBeanDescriptor[]) matches.toArray(kNoResults);
		}
        
		public virtual System.Object queryMatches(System.Object query, System.Object stateInformation)
		{
			// Filter callback: query is a name prefix and stateInformation is the tree pair being
			// tested. It returns the bean on a match and null otherwise.
			System.String prefix = (System.String) query;
			DirectoryPathAndEntry queryResult = (DirectoryPathAndEntry) stateInformation;
			CatalogCore.CatalogEntry ce = (CatalogCore.CatalogEntry) queryResult.getEntry();
			
			if (ce != null)
			{
				String instanceName = ce.getBean().getInstanceName();
            
				// This is a plain string prefix test, so the prefix "a/b" matches "a/bc" as well
				// as "a/b/c".
				if (instanceName.StartsWith(prefix))
				{
					return ce.getBean();
				}
			}
        
			return null;
		}
		
		public virtual System.Object updateBean(System.String instanceName, System.Object data)
		{
		    // The name must resolve to an existing entry. The data is forwarded to that bean's
		    // container, and the container's result is returned.
		    CatalogCore.CatalogEntry entry = (CatalogCore.CatalogEntry)fRootNode.getEntry(new DirectoryPathTokenizer(instanceName));
		    String containerName = entry.getBean().getContainerName();
		    
		    try
		    {
		      IContainerControlService controlService = BeanContainerCore.getContainerControlService(fPostOffice, containerName);
		      return controlService.updateBean(entry.getBean(), data);
		    }
		    catch(com.melsabex.isengard.messageprimitives.ConnectionException e)
		    {
		      // A lost connection is reported as BeanUpdateException.
		      throw new BeanUpdateException(e);
		    }
		}
        
		public virtual void  passivateBeans()
		{
		    VectorGlue all = new VectorGlue();
            // Add all nodes to an array, so we don't iterate over the structure we're deleting from.
		    IteratorGlue iter = fRootNode.iterator();
		    while(iter.hasNext())
		    {
		      DirectoryPathAndEntry pair = (DirectoryPathAndEntry)iter.next();
			  // Only CatalogEntry objects are collected; other tree entries are skipped.
			  if (pair.getEntry() is CatalogCore.CatalogEntry) {
		          all.add(pair.getEntry());
			  }
		    }

		    // Sort into reverse order based on startup order.
            CollectionsGlue.sort((ListGlue) all, new CatalogEntryComparator(this));
		
		    // Tell all the containers on the node that is passivating to passivate.
		    // This does not force a shutdown, the process must shutdown itself.
		    IteratorGlue containersToStop = all.iterator();
		    while(containersToStop.hasNext())
		    {
		      CatalogCore.CatalogEntry catalogEntry = (CatalogCore.CatalogEntry) containersToStop.next();
			  String containerName = catalogEntry.getBean().getContainerName();
		      
		      try
		      {
		        IContainerControlService controlService = BeanContainerCore.getContainerControlService(fPostOffice, containerName);
		        // A container that cannot be reached is skipped, and the remaining beans are still
		        // removed.
		        controlService.removeBean(catalogEntry.getBean());
		      } catch(ConnectionException) {
		      }
		    }
		    // The tree is emptied even when some containers could not be told to remove their
		    // beans.
		    fRootNode.clear();
		}
  }
}
