/*
 * Exposes a CatalogCore as the catalog message service. activate builds the core and registers
 * this bean for ICatalogService, and each service call then forwards to the core while holding the
 * instance lock. Checked exceptions from the core are rethrown as CatalogException, and
 * getCatalogService returns the service for callers on a given post office.
 */
using System;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.isengard.container.beans;
using com.melsabex.isengard.messageprimitives.service;
using com.melsabex.isengard.util.tree;
using com.melsabex.util.exception;
using com.melsabex.util.feedback;

namespace com.melsabex.isengard.catalog.server
{
	/// <summary>
	/// Catalog service bean. Every mutating call holds the instance lock, so
	/// catalog changes made through this bean are serialized.
	/// </summary>
	public class CatalogBean : com.melsabex.isengard.container.beans.AIsengardBean, ICatalogService, com.melsabex.isengard.messageprimitives.service.IMessageService, ICatalogServiceLocal
	{
		public const string kCatalogSeparator = "/";
		public const string kDatabaseServiceAttributeName = "database-service";
		public const string kUseDatabaseAttributeName = "use-database";
		public const string kCatalogFilenameAttributeName = "catalog-file";
        
		private CatalogCore fCatalogCore;
        
		private void  createCatalogCore()
		{
			fCatalogCore = new CatalogCore(getPostOffice(), getFeedbackChannel());
		}

        public override void activate()
		{
			// The core must exist before the service is registered, because incoming calls go
			// straight to fCatalogCore.
			createCatalogCore();
			createMessageService(typeof(ICatalogService), null);
		}

		public virtual void  addBean(IsengardBeanDescriptor bean)
		{
			lock (this)
			{
			  try {
				fCatalogCore.addBean(bean);
			  } catch (EntryAlreadyExistsException e) {
			    // The original exception is kept as the cause.
			    throw new CatalogException((Exception)e);
			  }
			}
		}

		public virtual System.Object updateBean(System.String instanceName, System.Object data)
		{
			lock (this)
			{
			  try {
			    return fCatalogCore.updateBean(instanceName, data);
			  } catch (EntryNotFoundException e) {
			    throw new CatalogException((Exception)e);
			  }
                			  catch (InvalidPathException e) {
			    throw new CatalogException((Exception)e);
			  }
			}
		}

		public virtual void  addBeans(IsengardBeanDescriptor[] beans)
		{
			lock (this)
			{
			  // Collects the beans that failed so that the rest of the batch is still attempted.
			  ListGlue failedBeans = new LinkedListGlue();
			  for (int i = 0; i < beans.Length; i++)
			  {
			    try
			    {
			      fCatalogCore.addBean(beans[i]);
			    }
			    catch (IsengardException e)
			    {
			      // Only IsengardException failures are recorded and skipped. Any other exception
			      // ends the loop, with the earlier beans already added.
			      failedBeans.add(beans[i]);
			      if (getFeedbackChannel().isDebugEnabled(getModule())) {
				  getFeedbackChannel().debug(getModule(),"Exception while adding beans.", e);
			      }
			    }
			  }
			
			  if (failedBeans.size() > 0)
			  {
			    // Example: with 5 beans of which 2 fail, the message reads "2 of 5 beans failed to
			    // activate." and the exception carries those 2 descriptors.
			    String msg = failedBeans.size().ToString() + " of " + beans.Length.ToString() + " beans failed to activate.";
			    throw new CatalogException(msg, (IsengardBeanDescriptor[]) failedBeans.toArray(new IsengardBeanDescriptor[0]));
			  }
			}
		}

		/// <summary>
		/// This call takes the instance lock, like the other mutators, and wraps any failure, including a
		/// missing entry, in CatalogException.
		/// </summary>
		public virtual void  removeBean(String bean)
		{
			lock (this)
			{
			try
			{
			  fCatalogCore.removeBeanFromCore(bean);
			}
			catch (Exception e)
			{
			  throw new CatalogException(e);
			}
			}
		}

		public virtual void  removeBeans(String[] beans)
		{
			lock (this)
			{
			  try {
			    // The core stops at the first failing name, and the names before it stay removed.
			    fCatalogCore.removeBeans(beans);
			  } catch (EntryNotFoundException e) {
			    throw new CatalogException((Exception)e);
			  }
			}
		}
        
		public virtual IsengardBeanDescriptor[] query(System.String query)
		{
			lock (this)
			{
			    // Also locked, so a query never interleaves with a mutation made through this
			    // bean.
			    return fCatalogCore.queryBeans(query);
			}
		}

		public static ICatalogService getCatalogService(com.melsabex.isengard.postoffice.PostOffice po)
		{
			try
			{
				// Looks up the ICatalogService through the given post office. A ServiceException
				// becomes an unchecked UnexpectedExceptionError.
				return (ICatalogService) MessageServiceFactory.getService(po, typeof(ICatalogService));
			}
			catch (ServiceException e)
			{
				throw new UnexpectedExceptionError((Exception)e);
			}
		}

		//------------------------------------------------------------------
        // Local API methods for the catalog service
        //------------------------------------------------------------------
		public virtual void  addClassBean(System.Type beanClazz)
		{
			// Places the bean in the controller container and goes through addBean, so it gets the
			// same locking and exception wrapping.
			IsengardBeanDescriptor bean = IsengardBeanDescriptor.getInitialBeanDescriptor(ICatalogService_Fields.kControllerContainerName, beanClazz);
			addBean(bean);
		}
        
		public virtual void  passivateBeans()
		{
			lock (this)
			{
			    // Removes the beans from their containers, newest first, and then empties the
			    // catalog.
			    fCatalogCore.passivateBeans();
			}
		}
	}
}
