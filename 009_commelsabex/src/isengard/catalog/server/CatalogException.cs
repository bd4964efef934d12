/*
 * Catalog failure type; when a batch add fails, it also carries the descriptors of the beans that
 * were not added.
 */
using System;
using com.melsabex.isengard.container.beans;

namespace com.melsabex.isengard.catalog.server
{
	public class CatalogException : IsengardException
	{
	    private const long serialVersionUID = -3278159634730694260L;
	    private IsengardBeanDescriptor[] fIsengardBeanDescriptor;
        
	    /// <summary>
	    /// Keeps the underlying failure as the cause.
	    /// </summary>
	    public CatalogException(System.Exception e) : base(e)
	    {
	    }
		
        public CatalogException()
        {
        }
		
        /// <summary>
        /// CatalogBean.addBeans uses this with a count message and the failed descriptors.
        /// </summary>
        public CatalogException(System.String message, IsengardBeanDescriptor[] descriptors) : base(message)
        {
            fIsengardBeanDescriptor = descriptors;
        }
		
	    protected internal virtual IsengardBeanDescriptor[] getIsengardBeanDescriptor()
	    {
	        return fIsengardBeanDescriptor;
	    }
		
	    protected internal virtual void  setIsengardBeanDescriptor(IsengardBeanDescriptor[] isengardBeanDescriptor)
	    {
	        this.fIsengardBeanDescriptor = isengardBeanDescriptor;
	    }
	}
}
