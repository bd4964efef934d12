using System;
using System.Reflection;
using com.melsabex.introscope.agent.trace;

namespace com.melsabex.introscope.agent.servletheaderdecorator.common
{
	/// <summary> This implementation caches the method for each operation across all the
	/// different types of the objects. Uses simple array.
	/// </summary>
	public class SimpleMethodCache:AbstractMethodCache
	{
		/// <summary> the internal cache for a specific tracer instance. All calls on for
		/// example class MyTracer's method like getServerName is very frequent.
		/// MyTracer is used with class A and B. Both A.getServerName and
		/// B.getServerName will be frequently invoked by tracer during it's
		/// process. If both A and B is a subclass of MyClass that has
		/// getServerName implemented, then MyTracer will have bad experience while
		/// at the same time poorly implemented example MyChildTracer is overriding
		/// this method to ask again and again.
		/// </summary>
		private MethodInfo[] m_methodCache;
		
		/// <summary> Constructor
		/// 
		/// </summary>
		/// <param name="size">
		/// int: defines the maximum allowed number of entries in the cache.
		/// </param>
		public SimpleMethodCache(int size, System.String[] methodNames, System.String[] overrideClassNames)
		{
			// One slot per method index, shared by all object types. Each methodIndex must be
			// below size.
			m_methodCache = new MethodInfo[size];
			this.m_methodNames = methodNames;
			this.m_overrideClassNames = overrideClassNames;
		}
		
		/// <summary> This implementation of getMethod uses a simple array based cache
		/// suitable for the caching need of only that index.
		/// 
		/// </summary>
		/// <param name="object_Renamed">
		/// the object that will be used to find whether the method
		/// exist. Note that this is an instance and not the class of
		/// instance
		/// </param>
		/// <param name="methodIndex">
		/// which method to use from cache
		/// </param>
		/// <param name="argClassArray">
		/// types of parameters to lookup. This is an optional
		/// parameter
		/// </param>
		/// <param name="tracerName">
		/// the name of the tracer using this cache. Just needed to
		/// print an error message
		/// </param>
		/// <returns> MethodInfo: the method object
		/// </returns>
		internal override MethodInfo getMethod(System.Object object_Renamed, int methodIndex, InvocationData invocationData, System.Type[] argClassArray, System.String tracerName)
		{
			// A null object is reported through AgentShim and returns null before the cache is
			// touched.
			if (object_Renamed == null)
			{
				AgentShim.handleError("Error: " + tracerName + ": object is null", null);
				return null;
			}
			
			MethodInfo method = null;
			// The slot ignores the object's type. Once it is filled, the method found for the
			// first object is returned for every later object, whatever its class.
			method = m_methodCache[methodIndex];
			// A null lookup result leaves the slot empty, so the lookup repeats on the next call.
			if (method == null)
			{
				method = PPAbstractTracer.getMethodSignature(object_Renamed, methodIndex, invocationData, argClassArray, false);
				m_methodCache[methodIndex] = method;
			}
			return method;
		}
		
		/// <summary> This implementation of getMethod uses a simple array based cache
		/// suitable for the caching need of only that index.
		/// 
		/// </summary>
		/// <param name="objClass">
		/// the class whose method will be looked for
		/// </param>
		/// <param name="methodIndex">
		/// which method to use from cache
		/// </param>
		/// <param name="argClassArray">
		/// types of parameters to lookup. This is an optional
		/// parameter
		/// </param>
		/// <param name="tracerName">
		/// the name of the tracer using this cache. Just needed to
		/// print an error message
		/// </param>
		/// <returns> MethodInfo: the method object
		/// </returns>
		internal override MethodInfo getMethodForClass(System.Type objClass, int methodIndex, InvocationData invocationData, System.Type[] argClassArray, System.String tracerName)
		{
			if (objClass == null)
			{
				AgentShim.handleError("Error: " + tracerName + ": classObj is null", null);
				return null;
			}
			
			MethodInfo method = null;
			// getMethod and getMethodForClass read and fill the same slot. Whichever runs first
			// for an index decides the method the other returns.
			method = m_methodCache[methodIndex];
			if (method == null)
			{
				method = PPAbstractTracer.getMethodSignatureForClass(objClass, methodIndex, invocationData, argClassArray, false);
				m_methodCache[methodIndex] = method;
			}
			return method;
		}

		/// <summary> This implementation of isMethodPresent uses simple array of non lazy
		/// init to check cache for method for that operation. Use this only for
		/// uncommon operations
		/// </summary>
		internal override bool isMethodPresent(System.Object obj, int methodIndex, System.Type[] argClassArray, System.String tracerName)
		{
			if (obj == null)
			{
				AgentShim.handleError("Error: " + tracerName + ": object is null", null);
				return false;
			}
			
			// This is the same slot again. A method cached by getMethod makes this return true
			// without a fresh lookup for obj's type.
			MethodInfo member = m_methodCache[methodIndex];
			if (member == null)
			{
				// Passes true and no invocation data, unlike getMethod, which passes false.
				member = PPAbstractTracer.getMethodSignature(obj, methodIndex, null, argClassArray, true);

				m_methodCache[methodIndex] = member;
			}
			return (member != null);
		}
	}
}
