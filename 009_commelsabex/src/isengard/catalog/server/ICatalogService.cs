/*
 * Remote contract of the catalog message service: add, update, remove and query beans by instance
 * name. Callers reach it through a post office as a message service.
 */
using System;
using com.melsabex.isengard.container.beans;

namespace com.melsabex.isengard.catalog.server
{
	public interface ICatalogService : com.melsabex.isengard.messageprimitives.service.IMessageService
	{
		void  addBean(IsengardBeanDescriptor desc);

		/// <summary> 
		/// Updates a bean in catalog and container, returns result Object when successful.
		/// </summary>
		Object updateBean(String instanceName, Object data);
    
		void  addBeans(IsengardBeanDescriptor[] desc);

		void  removeBean(System.String instanceName);

		void  removeBeans(System.String[] instanceNames);

		IsengardBeanDescriptor[] query(String query);
  }

	public struct ICatalogService_Fields
	{
		public readonly static int kInterfaceVersion = 1;
		/// <summary>
		/// Container name that CatalogBean.addClassBean assigns to class beans.
		/// </summary>
		public readonly static System.String kControllerContainerName = "controller";
	}
}
