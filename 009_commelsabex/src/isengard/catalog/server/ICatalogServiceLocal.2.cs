/*
 * Declares an in-process catalog contract with the same members as ICatalogService, but it does
 * not extend IMessageService.
 */
using System;
using com.melsabex.isengard.container.beans;

namespace com.melsabex.isengard.catalog.server
{
    public interface ICatalogServiceLocal
    {
        void addBean(IsengardBeanDescriptor bean);

        void addBeans(IsengardBeanDescriptor[] beans);

        void addClassBean(System.Type beanClazz);

        object updateBean(string instanceName, object data);

        void removeBean(string bean);

        void removeBeans(string[] beans);

        /// <summary>
        /// Returns the descriptors that match the given path string.
        /// </summary>
        IsengardBeanDescriptor[] query(string path);

        void passivateBeans();
    }
}
