/*
 * Keeps web service call details (operation namespace, operation name, service name and a
 * web-service flag) in one WSMContextProperty per thread, stored in a named thread data slot. A
 * private singleton owns the slot key, and the static insert, get and remove methods route through
 * it. Each setter reads the current thread's property and updates it, creating and storing a new
 * one first when the thread has none. Because thread data slots are per thread, values set on one
 * thread are not seen on another.
 */
using System;
using System.Threading;

namespace com.melsabex.powerpack.webservices.extension
{
	public class WSMThreadLocal
	{
		private const String kOpNS = "com.melsabex.introscope.webservice.OpNS";
		private static readonly WSMThreadLocal Instance = new WSMThreadLocal(kOpNS);
		
		private System.Random fRandom;
		private readonly string fKey;
		private readonly object fLock = new Object();

		private WSMThreadLocal(string key) 
		{
			fRandom = new Random();
			fKey = key;
			// Calling GetNamedDataSlot here allocates the named slot up front; later calls with
			// the same key return that slot.
			Thread.GetNamedDataSlot(fKey);
		}


		/// <summary>
		/// Replaces the whole property object for the current thread, so fields set earlier are
		/// lost.
		/// </summary>
		public void setWSMContextProperty(WSMContextProperty ctxProp) 
		{
			Thread.SetData(getDataSlot(), ctxProp);
		}

		public void setOpNameSpace(String OpNameSpace) 
		{
			WSMContextProperty ctxProp = getWSMContextProperty();
            
			if (ctxProp != null ) 
			{
				ctxProp.OpNameSpace = OpNameSpace;
			}
			else 
			{
				ctxProp = new WSMContextProperty();
				ctxProp.OpNameSpace = OpNameSpace;
				setWSMContextProperty(ctxProp);
			}
		}

		public void setOpName(String OpName) 
		{
			WSMContextProperty ctxProp = getWSMContextProperty();
            
			if (ctxProp != null ) 
			{
				ctxProp.OpName = OpName;
			}
			else 
			{
				ctxProp = new WSMContextProperty();
				ctxProp.OpName = OpName;
				setWSMContextProperty(ctxProp);
			}
		}


		public WSMContextProperty getWSMContextProperty ()
		{
			LocalDataStoreSlot dataSlot = getDataSlot();
			
			// Returns null on a thread where nothing has been stored yet.
			return (WSMContextProperty)Thread.GetData(dataSlot);
		}

		private LocalDataStoreSlot getDataSlot() 
		{
			return Thread.GetNamedDataSlot(fKey);
		}
		
		/*
		 Static methods for OpNameSpace
		*/

		public static String getOpNSFromCurrentThreadContext() 
		{
			// Getters return null, or false for the flag, when the thread has no property; they do
			// not create one.
			WSMContextProperty ctxProp = WSMThreadLocal.Instance.getWSMContextProperty();
			
			if (ctxProp != null)
				return ctxProp.OpNameSpace;
			else
				return null;		
		}

		public static void insertOpNSIntoThreadContext(string opNS) 
		{
			WSMThreadLocal.Instance.setOpNameSpace(opNS);
		}

		public static void removeOpNSFromThreadContext() 
		{
			// Clears the namespace and the operation name but keeps the property object with its
			// service name and flag; on a thread with no property this creates an empty one.
			WSMThreadLocal.Instance.setOpNameSpace(null);
			WSMThreadLocal.Instance.setOpName(null);
		}

		/*
		 Static methods for Operation Name
		*/
		public static String getOpNameFromCurrentThreadContext() 
		{
			WSMContextProperty ctxProp = WSMThreadLocal.Instance.getWSMContextProperty();
			
			if (ctxProp != null)
				return ctxProp.OpName;
			else
				return null;		
		}

		public static void insertOpNameIntoThreadContext(string opNS) 
		{
			WSMThreadLocal.Instance.setOpName(opNS);
		}

		public static void removeOpNameFromThreadContext() 
		{
			WSMThreadLocal.Instance.setOpName(null);
		}

		public static void insertServiceNameIntoThreadContext(string ServiceName) 
		{
			WSMThreadLocal.Instance.setServiceName(ServiceName);
		}

		public static string getServiceNameFromCurrentThreadContext() 
		{
			WSMContextProperty ctxProp = WSMThreadLocal.Instance.getWSMContextProperty();
			
			if (ctxProp != null)
				return ctxProp.ServiceName;
			else
				return null;		
		}

		public void setServiceName(string ServiceName)
		{
			WSMContextProperty ctxProp = getWSMContextProperty();
            
			if (ctxProp != null )
			{
				ctxProp.ServiceName = ServiceName;
			}
			else 
			{
				ctxProp = new WSMContextProperty();
				ctxProp.ServiceName = ServiceName;
				setWSMContextProperty(ctxProp);
			}
		}
		
		public static void insertIsWebServiceIntoThreadContext(bool isWebService) 
		{
			WSMThreadLocal.Instance.setIsWebService(isWebService);
		}

		public void setIsWebService(bool isWebService) 
		{
			WSMContextProperty ctxProp = getWSMContextProperty();
            
			if (ctxProp != null )
			{
				ctxProp.IsWebService = isWebService;
			}
			else 
			{
				ctxProp = new WSMContextProperty();
				ctxProp.IsWebService = isWebService;
				setWSMContextProperty(ctxProp);
			}
		}
		
		public static bool getIsWebServiceFromCurrentThreadContext() 
		{
			WSMContextProperty ctxProp = WSMThreadLocal.Instance.getWSMContextProperty();
			
			if (ctxProp != null)
			{
				return ctxProp.IsWebService;
			}
			else
				return false;		
		}

	}

    
}
