using System;
using System.Reflection;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.trace;

namespace com.melsabex.introscope.agent.servletheaderdecorator.common
{
	/// <summary> This implementation caches the method for one operation across all the
	/// different types of the objects. Uses WeakHashMap.<br>
	/// Consider a specific tracer instance. Calls on for example class MyTracer's
	/// method like getServerName is very frequent. MyTracer is used with class A
	/// and B. Both A.getServerName and B.getServerName will be frequently invoked
	/// by tracer during it's process. If both A and B is a subclass of MyClass that
	/// has getServerName implemented, then MyTracer will have bad experience while
	/// at the same time poorly implemented example MyChildTracer is overriding
	/// this method to ask again and again. Hence it is beneficial to have a
	/// per instance cache.
	/// </summary>
	public class MultiMethodCache:AbstractMethodCache
	{
		/// <summary> the internal cache</summary>
		private WeakHashMapGlue[] m_methodCache;
		
		/// <summary> constructor for a per instance cache
		/// 
		/// </summary>
		/// <param name="size">to hold
		/// 
		/// </param>
		public MultiMethodCache(int size, System.String[] methodNames, System.String[] overrideClassNames)
		{
			// One map per method index, created on first use. Every methodIndex passed later must
			// be below size, or the array access throws.
			m_methodCache = new WeakHashMapGlue[size];
			this.m_methodNames = methodNames;
			this.m_overrideClassNames = overrideClassNames;
		}
		
		/// <summary> looks up the cache to find the method</summary>
		/// <param name="index">
		/// method name to search
		/// </param>
		/// <param name="objClass">
		/// type of object for which index is
		/// </param>
		/// <returns>  method found in the cache
		/// 
		/// </returns>
		private MethodInfo cacheGet(int index, System.Type objClass)
		{
			// lazy init
			if (m_methodCache[index] == null)
			{
				m_methodCache[index] = new WeakHashMapGlue();
			}
			return (MethodInfo) m_methodCache[index].getValue(objClass);
		}
		
		/// <summary> put a method to cache</summary>
		/// <param name="index">
		/// method name that is 'method'
		/// </param>
		/// <param name="objClass">
		/// - the class of the object to find method
		/// </param>
		/// <param name="method">
		/// the method to put
		/// </param>
		private void  cachePut(int index, System.Type objClass, MethodInfo method)
		{
			// lazy init
			if (m_methodCache[index] == null)
			{
				m_methodCache[index] = new WeakHashMapGlue();
			}
			m_methodCache[index].put(objClass, method);
		}
		
		/// <summary> This implementation of getMethod may use a cache best suited for the
		/// need of only that index
		/// </summary>
		internal override MethodInfo getMethod(System.Object object_Renamed, int methodIndex, InvocationData invocationData, System.Type[] argClassArray, System.String tracerName)
		{
			if (object_Renamed == null)
			{
				AgentShim.handleError("Error: " + tracerName + ": object is null", null);
				return null;
			}

			MethodInfo member = null;
			// Entries are keyed by the runtime type, so objects of different classes that share an
			// index each get their own MethodInfo.
			member = cacheGet(methodIndex, object_Renamed.GetType());
			
			// A null lookup result is stored too, but it reads back as null. The reflective lookup
			// therefore runs again on each call for that type.
			if (member == null)
			{
				member = PPAbstractTracer.getMethodSignature(object_Renamed, methodIndex, invocationData, argClassArray, false);
				cachePut(methodIndex, object_Renamed.GetType(), member);
			}
			return member;
		}
		
		/// <summary> This implementation of getMethodForClass may use a cache best suited
		/// for multiple types of methods that can be invoked for one class
		/// </summary>
		internal override MethodInfo getMethodForClass(System.Type objClass, int methodIndex, InvocationData invocationData, System.Type[] argClassArray, System.String tracerName)
		{
			// A null type is reported through AgentShim and yields null rather than an exception.
			if (objClass == null)
			{
				AgentShim.handleError("Error: " + tracerName + ": classObj is null", null);
				return null;
			}
			
			MethodInfo member = null;
			member = cacheGet(methodIndex, objClass);
			if (member == null)
			{
				member = PPAbstractTracer.getMethodSignatureForClass(objClass, methodIndex, invocationData, argClassArray, false);
				
				cachePut(methodIndex, objClass, member);
			}
			return member;
		}
		
		/// <summary> This implementation of isMethodPresent may use a cache best suited
		/// for the caching need of only that index
		/// </summary>
		internal override bool isMethodPresent(System.Object obj, int methodIndex, System.Type[] argClassArray, System.String tracerName)
		{
			if (obj == null)
			{
				AgentShim.handleError("Error: " + tracerName + ": object is null", null);
				return false;
			}
			
			// This shares the slot with getMethod and getMethodForClass. A method cached by either
			// one answers this check for the same index and type, and the reverse also holds.
			MethodInfo member = cacheGet(methodIndex, obj.GetType());
			if (member == null)
			{
				// Passes true as the last argument and no invocation data, unlike getMethod, which
				// passes false.
				member = PPAbstractTracer.getMethodSignature(obj, methodIndex, null, argClassArray, true);

				cachePut(methodIndex, obj.GetType(), member);
			}
			return (member != null);
		}


	}
}
