/*
 * Hosts the beans of one named container. It registers itself on the post office as the container
 * control service, activates beans as descriptors are added, and keeps them keyed by instance
 * name. Each bean receives a rising startup number, and passivation stops beans in the reverse of
 * that order. One object lock guards the active flag, the bean map during add, update and remove,
 * and the shared state store that BeanActivator exposes to beans.
 */
using System;
using com.melsabex.isengard.postoffice;
using com.melsabex.isengard.messageprimitives.service;
using com.melsabex.isengard.messageprimitives;
using com.melsabex.util.text;
using com.melsabex.util.feedback;
using com.melsabex.util.exception;
using com.melsabex.isengard.container.beans;
using com.melsabex.dotnetglue.java.util;
using System.Collections;

namespace com.melsabex.isengard.container {

	public class BeanContainerCore:IContainerControlService, IMessageService
	{
		/// <summary>
		/// Orders activators by descending startup order. With orders 0, 1 and 2 the sorted list is
		/// 2, 1, 0, so the most recently added bean stops first.
		/// </summary>
		private class BeanActivatorComparator : IComparer
		{
			public virtual int Compare(System.Object o1, System.Object o2)
			{
				BeanActivator b1 = (BeanActivator) o1;
				BeanActivator b2 = (BeanActivator) o2;
				return b2.fStartupOrder - b1.fStartupOrder;
			}
		}

        private PostOffice fPostOffice;
        private MapGlue fBeans;
        private SetGlue fInitialBeans;
        private System.Boolean fActive;
        private RegisteredMessageService fControlService;
        private System.Int32 fOrder;
        private System.String fName;
        private IModuleFeedbackChannel fFeedback;
		private static Module sModule = new Module("BeanContainerCore");

        /// <summary>
        /// Ctor for BeanContainerCore
        /// 
        /// </summary>
        public BeanContainerCore(PostOffice postOffice, System.String containerName)
        {
            fPostOffice = postOffice;
            fFeedback = postOffice.getFeedbackChannel();
            fName = containerName;
            fBeans = new HashMapGlue();
            fInitialBeans = new HashSetGlue();

            try
            {
				fControlService = new RegisteredMessageService(fPostOffice);
				// The core registers itself under the container name so that shutdownContainer can
				// be invoked through the message service. An interface error here is turned into
				// an UnexpectedExceptionError.
				fControlService.registerService(typeof(IContainerControlService), containerName, this);
			}
			catch (InvalidIsengardInterface ex)
			{
				throw new UnexpectedExceptionError(ex);
			}
			fActive = true;
			
			if (getFeedbackChannel().isDebugEnabled(sModule))
			{
				IStringLocalizer stringLoc = IsengardStrings.getInstance(getFeedbackChannel()).getStringLocalizer();
				getFeedbackChannel().debug(sModule, stringLoc.IStringLocalizer_getFormattedLocalizedString("BEAN_CONTAINER_CORE_ACTIVATION", containerName));
			}
		}
		

		/// <summary>
		/// Returns a message service proxy for the control service of the named container on the
		/// given post office.
		/// </summary>
		public static IContainerControlService getContainerControlService(PostOffice po, System.String containerName)
		{
			return (IContainerControlService) MessageServiceFactory.getInterface(po, typeof(IContainerControlService), containerName);
		}
		
		public virtual bool isActive()
		{
			lock (this)
			{
				return fActive;
			}
		}
		
		/// <summary>
		/// Method passivate
		/// 
		/// </summary>
		public virtual void  passivate()
		{
			// Clearing the flag first makes addBean reject new beans during shutdown.
			lock (this)
			{
				fActive = false;
			}
			// Beans are passivated in descending startup order and the map is then cleared;
			// fInitialBeans then goes through the same sort and passivation.
			ListGlue sortedDescriptors = new LinkedListGlue(fBeans.values());
			CollectionsGlue.sort(sortedDescriptors, new BeanActivatorComparator());
			IteratorGlue it = sortedDescriptors.iterator();
			while (it.hasNext())
			{
				BeanActivator b = (BeanActivator) it.next();
				b.passivateBean();
			}
			
			fBeans.clear();
			
			sortedDescriptors.clear();
			
			((CollectionGlue) sortedDescriptors).addAll(fInitialBeans);
			CollectionsGlue.sort(sortedDescriptors, new BeanActivatorComparator());
			it = sortedDescriptors.iterator();
			while (it.hasNext())
			{
				BeanActivator b = (BeanActivator) it.next();
				b.passivateBean();
			}
			
			fInitialBeans.clear();
			
			sortedDescriptors.clear();
			
			// The control service is closed last.
			fControlService.close();
			fActive = false;
		}
		
		private void  passivateBean(System.String name)
		{
			BeanActivator b = (BeanActivator) fBeans.getValue(name);
			if (b != null)
			{
				b.passivateBean();
			}
		}
		
		/// <summary>
		/// A closed container throws. The startup counter is incremented before activation, so a
		/// bean that fails still consumes a number, and its activator enters the map only after
		/// activateBean succeeds.
		/// </summary>
		public virtual void  addBean(IsengardBeanDescriptor bean)
		{
			lock (this)
			{
				if (!fActive)
					throw new BeanActivationException("Container Closed");
				
				BeanActivator b = new BeanActivator(this, fOrder++, bean);
				b.activateBean();
				fBeans.put(bean.getInstanceName(), b);
			}
		}
		
		/// <summary>
		/// Forwards the data to the bean registered under the descriptor's instance name and
		/// returns its result. An IsengardException is wrapped as a BeanUpdateException.
		/// </summary>
		public virtual System.Object updateBean(IsengardBeanDescriptor bean, System.Object data)
		{
			lock (this)
			{
				try
				{
					BeanActivator b = (BeanActivator) fBeans.getValue(bean.getInstanceName());
					return b.getBean().updateInstanceData(data);
				}
				catch (IsengardException e)
				{
					throw new BeanUpdateException(e);
				}
			}
		}
		
		/// <summary>
		/// Passivates the bean and then removes it from the map; an unknown name does nothing.
		/// </summary>
		public virtual void  removeBean(IsengardBeanDescriptor bean)
		{
			lock (this)
			{
				System.String name = bean.getInstanceName();
				passivateBean(name);
				fBeans.remove(name);
			}
		}
		
		public virtual PostOffice getPostOffice()
		{
			return fPostOffice;
		}
		
		public virtual IModuleFeedbackChannel getFeedbackChannel()
		{
			return fFeedback;
		}
		
		/// <summary>
		/// Entry point for the control service; it does the same work as passivate.
		/// </summary>
		public virtual void  shutdownContainer()
		{
			passivate();
		}
		
		/// <summary>
		/// Key/value store shared by all beans of this container through BeanActivator.
		/// </summary>
		private HashMapGlue fSharedState = new HashMapGlue();
		
		public virtual System.Object getSharedState(System.Object key)
		{
			lock (this)
			{
				return fSharedState.getValue(key);
			}
		}
		
		public virtual void setSharedState(System.Object key, System.Object value_Renamed)
		{
			lock (this)
			{
				fSharedState.put(key, value_Renamed);
			}
		}
		
		/// <returns> The name of the container.
		/// </returns>
		public virtual System.String getName()
		{
			return fName;
		}
	}
}
