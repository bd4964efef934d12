/*
 * Declares the catalog message service for adding, updating, removing and querying bean
 * descriptors, and for passivating beans.
 */
using System;
using com.melsabex.isengard.container.beans;
using com.melsabex.isengard.messageprimitives.service;

namespace com.melsabex.isengard.catalog.server
{
    public interface ICatalogService : IMessageService
    {
        void addBean(IsengardBeanDescriptor bean);

        void addBeans(IsengardBeanDescriptor[] beans);

        void addClassBean(System.Type beanClazz);

        /// <summary>
        /// Updates the named instance with the given data and returns an object result.
        /// </summary>
        object updateBean(string instanceName, object data);

        void removeBean(string bean);

        void removeBeans(string[] beans);

        IsengardBeanDescriptor[] query(string path);

        void passivateBeans();
    }
}
