/*
 * Gives servlet tracers static reflection helpers. They take a probed method's arguments out of
 * InvocationData, look up a method by its index in the shared m_methodCache, and invoke that
 * method on a target object. Every helper reports trouble through AgentShim.handleError and
 * returns null or nothing instead of throwing, so callers must read null as "missing or failed".
 * The getMethodSignature pair resolves a method by its cached name, optionally on an override
 * class, and its silent flag suppresses lookup reports. The helpers that use m_methodCache
 * dereference it directly, so it must be assigned before they run.
 */
namespace com.melsabex.introscope.agent.servletheaderdecorator.common
{
	
public abstract class PPAbstractTracer:com.melsabex.introscope.agent.trace.ASingleInstanceTracerFactory
	{
		/// <summary>
		/// These are the servlet types named as plain strings, so referring to them does not
		/// require the servlet classes to be loadable.
		/// </summary>
		protected internal const System.String kstClassName_HttpServletRequest = "javax.servlet.http.HttpServletRequest";
		protected internal const System.String kstClassName_HttpServletResponse = "javax.servlet.http.HttpServletResponse";
		protected internal const System.String kstClassName_HttpServletResponseWrapper = "javax.servlet.http.HttpServletResponseWrapper";
		public const System.String kstTracerName = "PPAbstractTracer";
		public const char kchMetricComponentSeparator = '|';
		/// <summary>
		/// These shared empty arrays serve parameterless lookups and calls, so each such call does
		/// not allocate a new array.
		/// </summary>
		public static readonly System.Type[] kEmptyClassArray = new System.Type[0];
		public static readonly System.Object[] kEmptyObjectArray = new System.Object[0];
		/// <summary>
		/// The cache is static, so every subclass reads the same instance, and whichever assignment
		/// happens last applies to all tracers.
		/// </summary>
		protected internal static AbstractMethodCache m_methodCache = null;
		
		/// <summary>
		/// The helpers below tag their cache calls with the constant kstTracerName, not with this
		/// per-subclass name.
		/// </summary>
		public abstract System.String getTracerName();
		
		public PPAbstractTracer(IAgent agent, com.melsabex.util.properties.AttributeListing arg1, com.melsabex.introscope.agent.trace.ProbeIdentification arg2, System.Object arg3):base(agent, arg1, arg2, arg3)
		{
		}
		
		/// <summary>
		/// Resolves the method at methodIndex for the given object's type and argument types
		/// through the shared cache. Any caching behaviour belongs to m_methodCache.
		/// </summary>
		protected internal static System.Reflection.MethodInfo getMethodCached(System.Object object_Renamed, int methodIndex, com.melsabex.introscope.agent.trace.InvocationData invocationData, System.Type[] argClassArray)
		{
			return m_methodCache.getMethod(object_Renamed, methodIndex, invocationData, argClassArray, kstTracerName);
		}
		
		
		/// Convenience method for finding methods on a particular class.
		/// 
		protected internal static System.Reflection.MethodInfo getMethodCachedForClass(System.Type classObj, int methodIndex, com.melsabex.introscope.agent.trace.InvocationData invocationData, System.Type[] argClassArray)
		{
			// This is the same as getMethodCached but resolves against a given type instead of an
			// instance's type.
			return m_methodCache.getMethodForClass(classObj, methodIndex, invocationData, argClassArray, kstTracerName);
		}
		
		
		/// Convenience method for finding methods on a particular class.
		/// 
		public static bool isMethodPresent(System.Object obj, int methodIndex, System.Type[] argClassArray)
		{
			// This check carries no InvocationData, so the cache gets no probe context for it.
			return m_methodCache.isMethodPresent(obj, methodIndex, argClassArray, kstTracerName);
		}
		
		
		/// Returns the parameter on the invoked method.
		/// <parm name="data">Data from the invocation.  This tells us what the param positions are
		/// <parm name="paramPos">The parameter of interest</parm>
		/// <return>The object in that slot, or null if there's an error</return>
		public static System.Object getParameter(com.melsabex.introscope.agent.trace.InvocationData data, int paramPos)
		{
			//pull the data out of the invocation..
			if (!data.hasInvocationParametersAvailable())
			{
				// Tracers whose probes do not capture arguments end up here, and the caller
				// receives null.
				AgentShim.handleError("Error: PPAbstractTracer: no parameters available.  Have you used the right tracer?", null);
				return null;
			}
			
			//Is this a workable parameter?
			if (data.getInvocationParameterCount() <= paramPos)
			{
				// This rejects any position at or past the count. For example, with 2 parameters a
				// paramPos of 2 or more fails, leaving positions 0 and 1.
				AgentShim.handleError("Error: PPAbstractTracer: there aren't that many parameters", null);
				return null;
			}
			
			System.Object param = data.getInvocationParameterAsObject(paramPos);
			if (param == null)
			{
				// A genuinely null argument is also reported as an error. A null return can
				// therefore mean no parameters, an out-of-range position, or a null value.
				AgentShim.handleError("Error: PPAbstractTracer: param " + paramPos + " is null", null);
				return null;
			}
			return param;
		}
		
		
		/// Invokes the specified method, and returns a Object.
		/// <parm name="source">Object instance we're going to invoke on</parm>
		public static System.Object getObjectResult(System.Object source, com.melsabex.introscope.agent.trace.InvocationData data, int methodIndex)
		{
			if (source == null)
			{
				// A null target returns null without a report, unlike a missing method or a failed
				// call.
				return null;
			}
			
			//look for the method
			System.Reflection.MethodInfo method = getMethodCached(source, methodIndex, data, kEmptyClassArray);
			// The empty type array selects the parameterless overload of the cached method name.
			if (method == null)
			{
				
				AgentShim.handleError("Error: PPAbstractTracer no " + m_methodCache.getMethodName(methodIndex) + " method found", null);
				return null;
			}
			
			//Now we've got the data, and the method, invoke it..
			try
			{
				// The method is invoked with no arguments, and its result is returned unchanged. A
				// null result from the target looks the same as a failure to the caller.
				System.Object ret_Renamed = com.melsabex.dotnetglue.java.lang.reflect.MethodGlue.invoke(method, source, kEmptyObjectArray);
				return ret_Renamed;
			}
			catch (System.Reflection.TargetInvocationException tie)
			{
				// The probe's class and method name are added to the error text when data is
				// present. Otherwise the text says "Unknown".
				System.String probeInfoStr = "Unknown";
				if (data != null)
				{
					com.melsabex.introscope.agent.trace.ProbeIdentification probeInfo = data.getProbeInformation().getProbeIdentification();
					probeInfoStr = probeInfo.getProbeClassName() + " " + probeInfo.getProbeMethodName();
				}
				// TargetInvocationException wraps whatever the target method threw.
				// GetBaseException reports the innermost exception rather than the wrapper.
				AgentShim.handleError("Error: PPAbstractTracer" + " a problem occurred while accessing " + m_methodCache.getMethodName(methodIndex) + ": " + probeInfoStr, tie.GetBaseException());
				return null;
			}
			catch (System.Exception e)
			{
				System.String probeInfoStr = "Unknown";
				if (data != null)
				{
					com.melsabex.introscope.agent.trace.ProbeIdentification probeInfo = data.getProbeInformation().getProbeIdentification();
					probeInfoStr = probeInfo.getProbeClassName() + " " + probeInfo.getProbeMethodName();
				}
				// Any other failure from MethodGlue.invoke is reported as it is.
				AgentShim.handleError("Error: PPAbstractTracer" + " a problem occurred while accessing " + m_methodCache.getMethodName(methodIndex) + ": " + probeInfoStr, e);
				return null;
			}
		}
		
		
		/// Version 1 Delegator
		protected internal static void invoke1ArgReturnsVoid(System.Object source, com.melsabex.introscope.agent.trace.InvocationData data, int methodIndex, System.Object arg, System.Type argClass)
		{
			// A null target returns quietly, with nothing invoked and nothing reported.
			if (source == null)
			{
				return ;
			}
			
			// A one-element type array picks the overload with that single parameter type. For
			// example, argClass String finds name(String), not name(Object).
			System.Type[] argClassArray = new System.Type[]{argClass};
			
			//look for the method
			System.Reflection.MethodInfo method = getMethodCached(source, methodIndex, data, argClassArray);
			
			if (method == null)
			{
				
				// Missing methods are reported but not thrown, so the probed call carries on.
				AgentShim.handleError("Error: PPAbstractTracer no " + m_methodCache.getMethodName(methodIndex) + " method found", null);
				return ;
			}
			
			//Now we've got the data, and the method, invoke it..
			try
			{
				// The argument is wrapped to match the single-entry type array used for the
				// lookup.
				System.Object[] args = new System.Object[]{arg};
				com.melsabex.dotnetglue.java.lang.reflect.MethodGlue.invoke(method, source, args);
			}
			catch (System.Reflection.TargetInvocationException tie)
			{
				System.String probeInfoStr = "Unknown";
				if (data != null)
				{
					com.melsabex.introscope.agent.trace.ProbeIdentification probeInfo = data.getProbeInformation().getProbeIdentification();
					probeInfoStr = probeInfo.getProbeClassName() + " " + probeInfo.getProbeMethodName();
				}
				// The innermost exception from the target is reported, and the method returns
				// normally.
				AgentShim.handleError("Error: PPAbstractTracer" + " a problem occurred while accessing " + m_methodCache.getMethodName(methodIndex) + ": " + probeInfoStr, tie.GetBaseException());
			}
			catch (System.Exception e)
			{
				System.String probeInfoStr = "Unknown";
				if (data != null)
				{
					com.melsabex.introscope.agent.trace.ProbeIdentification probeInfo = data.getProbeInformation().getProbeIdentification();
					probeInfoStr = probeInfo.getProbeClassName() + " " + probeInfo.getProbeMethodName();
				}
				AgentShim.handleError("Error: PPAbstractTracer" + " a problem occurred while accessing " + m_methodCache.getMethodName(methodIndex) + ": " + probeInfoStr, e);
			}
		}
		
		
		/// Version 1 Delegator
		public static System.Object invoke1ArgReturnsObject(System.Object source, com.melsabex.introscope.agent.trace.InvocationData data, int methodIndex, System.Object arg, System.Type argClass)
		{
			// This works like invoke1ArgReturnsVoid but hands back the target's return value, or
			// null on any failure.
			if (source == null)
			{
				return null;
			}
			//look for the method
			System.Type[] argClassArray = new System.Type[]{argClass};
			System.Reflection.MethodInfo method = getMethodCached(source, methodIndex, data, argClassArray);
			
			if (method == null)
			{
				
				AgentShim.handleError("Error: PPAbstractTracer no " + m_methodCache.getMethodName(methodIndex) + " method found", null);
				// A lookup miss returns null, which looks the same as a null result from the
				// target.
				return null;
			}
			
			//Now we've got the data, and the method, invoke it..
			try
			{
				System.Object[] args = new System.Object[]{arg};
				// The single argument is passed in the position that matches argClass.
				return com.melsabex.dotnetglue.java.lang.reflect.MethodGlue.invoke(method, source, args);
			}
			catch (System.Reflection.TargetInvocationException tie)
			{
				System.String probeInfoStr = "Unknown";
				if (data != null)
				{
					com.melsabex.introscope.agent.trace.ProbeIdentification probeInfo = data.getProbeInformation().getProbeIdentification();
					probeInfoStr = probeInfo.getProbeClassName() + " " + probeInfo.getProbeMethodName();
				}
				AgentShim.handleError("Error: PPAbstractTracer" + " a problem occurred while accessing " + m_methodCache.getMethodName(methodIndex) + ": " + probeInfoStr, tie.GetBaseException());
				// Target exceptions are unwrapped, reported and turned into a null return.
				return null;
			}
			catch (System.Exception e)
			{
				System.String probeInfoStr = "Unknown";
				if (data != null)
				{
					com.melsabex.introscope.agent.trace.ProbeIdentification probeInfo = data.getProbeInformation().getProbeIdentification();
					probeInfoStr = probeInfo.getProbeClassName() + " " + probeInfo.getProbeMethodName();
				}
				AgentShim.handleError("Error: PPAbstractTracer" + " a problem occurred while accessing " + m_methodCache.getMethodName(methodIndex) + ": " + probeInfoStr, e);
				return null;
			}
		}
		
		
		/// Invokes the specified method.  Only to be used when missing method exceptions are ok.
		/// <parm name="source">Object instance we're going to invoke on</parm>
		public static void  invokeReturnsVoid(System.Object source, com.melsabex.introscope.agent.trace.InvocationData data, int methodIndex, System.Object[] args, System.Type[] argClassArray)
		{
			// This is the general form. args are passed by position and should line up with
			// argClassArray, which chose the overload.
			if (source == null)
			{
				return ;
			}
			
			//look for the method
			System.Reflection.MethodInfo method = getMethodCached(source, methodIndex, data, argClassArray);
			if (method == null)
			{
				
				// The missing method is still reported here, even for callers that expect it may
				// be absent.
				AgentShim.handleError("Error: PPAbstractTracer no " + m_methodCache.getMethodName(methodIndex) + " method found", null);
				return ;
			}
			
			//Now we've got the data, and the method, invoke it..
			try
			{
				// Any return value of the target is discarded.
				com.melsabex.dotnetglue.java.lang.reflect.MethodGlue.invoke(method, source, args);
			}
			catch (System.Reflection.TargetInvocationException tie)
			{
				System.String probeInfoStr = "Unknown";
				if (data != null)
				{
					com.melsabex.introscope.agent.trace.ProbeIdentification probeInfo = data.getProbeInformation().getProbeIdentification();
					probeInfoStr = probeInfo.getProbeClassName() + " " + probeInfo.getProbeMethodName();
				}
				
				// The error text names the cached method and the probe point, and it reports the
				// innermost exception.
				AgentShim.handleError("Error: PPAbstractTracer" + " a problem occurred while accessing " + m_methodCache.getMethodName(methodIndex) + ": " + probeInfoStr, tie.GetBaseException());
			}
			catch (System.Exception e)
			{
				System.String probeInfoStr = "Unknown";
				if (data != null)
				{
					com.melsabex.introscope.agent.trace.ProbeIdentification probeInfo = data.getProbeInformation().getProbeIdentification();
					probeInfoStr = probeInfo.getProbeClassName() + " " + probeInfo.getProbeMethodName();
				}
				
				AgentShim.handleError("Error: PPAbstractTracer" + " a problem occurred while accessing " + m_methodCache.getMethodName(methodIndex) + ": " + probeInfoStr, e);
			}
		}
		
		
		
		/// Invokes the specified method, and returns a Object.
		/// <parm name="source">Object instance we're going to invoke on</parm>
		public static System.Object invokeReturnsObject(System.Object source, com.melsabex.introscope.agent.trace.InvocationData data, int methodIndex, System.Object[] args, System.Type[] argClassArray)
		{
			// This is the general form of getObjectResult, for any number of arguments described
			// by argClassArray.
			if (source == null)
			{
				return null;
			}
			
			//look for the method
			System.Reflection.MethodInfo method = getMethodCached(source, methodIndex, data, argClassArray);
			if (method == null)
			{
				
				AgentShim.handleError("Error: PPAbstractTracer no " + m_methodCache.getMethodName(methodIndex) + " method found", null);
				return null;
			}
			
			//Now we've got the data, and the method, invoke it..
			try
			{
				// Every failure path below returns null, so null here cannot be told apart from a
				// target that returned null.
				return com.melsabex.dotnetglue.java.lang.reflect.MethodGlue.invoke(method, source, args);
			}
			catch (System.Reflection.TargetInvocationException tie)
			{
				System.String probeInfoStr = "Unknown";
				if (data != null)
				{
					com.melsabex.introscope.agent.trace.ProbeIdentification probeInfo = data.getProbeInformation().getProbeIdentification();
					probeInfoStr = probeInfo.getProbeClassName() + " " + probeInfo.getProbeMethodName();
				}
				AgentShim.handleError("Error: PPAbstractTracer" + " a problem occurred while accessing " + m_methodCache.getMethodName(methodIndex) + ": " + probeInfoStr, tie.GetBaseException());
				return null;
			}
			catch (System.Exception e)
			{
				System.String probeInfoStr = "Unknown";
				if (data != null)
				{
					com.melsabex.introscope.agent.trace.ProbeIdentification probeInfo = data.getProbeInformation().getProbeIdentification();
					probeInfoStr = probeInfo.getProbeClassName() + " " + probeInfo.getProbeMethodName();
				}
				AgentShim.handleError("Error: PPAbstractTracer" + " a problem occurred while accessing " + m_methodCache.getMethodName(methodIndex) + ": " + probeInfoStr, e);
				return null;
			}
		}
		
		/// <summary>
		/// Finds the method named at methodIndex without the cache. It searches the cache's
		/// override class if one is set, and otherwise the object's runtime type. The null-object
		/// and class-load reports ignore silent, and silent applies only in
		/// getMethodSignatureForClass.
		/// </summary>
		internal static System.Reflection.MethodInfo getMethodSignature(System.Object object_Renamed, int methodIndex, com.melsabex.introscope.agent.trace.InvocationData data, System.Type[] argClassArray, bool silent)
		{
			if (object_Renamed == null)
			{
				// A null object cannot supply a type or class loader, so the lookup stops with a
				// report.
				AgentShim.handleError("Error: PPAbstractTracer: object is null", null);
				return null;
			}
			
			//examine to see if the method cache specifies a different class
			if (m_methodCache.getOverrideClassName(methodIndex) != null && m_methodCache.getOverrideClassName(methodIndex).Length > 0)
			{
				// The object's own class loader is used, so the override name resolves in the same
				// loading context as the probed object.
				com.melsabex.dotnetglue.java.lang.ClassLoaderGlue contextClassLoader = com.melsabex.dotnetglue.java.lang.ClassGlue.getClassLoader(object_Renamed.GetType());
				
				System.Type classObj = null;
				try
				{
					classObj = com.melsabex.dotnetglue.java.lang.ClassGlue.forName(m_methodCache.getOverrideClassName(methodIndex), true, contextClassLoader);
				}
				catch (System.TypeLoadException e)
				{
					// Only TypeLoadException is caught here. Any other exception from forName
					// propagates to the caller.
					AgentShim.handleError("BRT: PPAbstractTracer: getMethodSignature: Unable find " + m_methodCache.getOverrideClassName(methodIndex), e);
					return null;
				}
				// When an override name is present, the method is looked up on that class instead
				// of on the object's type.
				return getMethodSignatureForClass(classObj, methodIndex, data, argClassArray, silent);
			}
			
			// The runtime type is used, so methods declared on a subclass of the declared
			// parameter type are found too.
			return getMethodSignatureForClass(object_Renamed.GetType(), methodIndex, data, argClassArray, silent);
		}
		
		
		/// Convenience method for finding methods on a particular class.
		/// 
		internal static System.Reflection.MethodInfo getMethodSignatureForClass(System.Type classObj, int methodIndex, com.melsabex.introscope.agent.trace.InvocationData data, System.Type[] argClassArray, bool silent)
		{
			
			
			if (classObj == null)
			{
				// A null type is reported whatever silent is set to.
				AgentShim.handleError("Error: PPAbstractTracer: classObj is null", null);
				return null;
			}
			// The method name comes from the cache by index. The argument types alone choose among
			// overloads.
			System.String methodName = m_methodCache.getMethodName(methodIndex);
			System.Reflection.MethodInfo ret_Renamed = null;
			try
			{
				ret_Renamed = com.melsabex.dotnetglue.java.lang.ClassGlue.getMethod(classObj, methodName, argClassArray);
			}
			catch (System.Exception t)
			{
				// The probe's class and method name are added to the report when data is present,
				// and the text says "Unknown" otherwise.
				System.String probeInfoStr = "Unknown";
				if (data != null)
				{
					com.melsabex.introscope.agent.trace.ProbeIdentification probeInfo = data.getProbeInformation().getProbeIdentification();
					probeInfoStr = probeInfo.getProbeClassName() + " " + probeInfo.getProbeMethodName();
				}
				
				// Lookup exceptions are always turned into null. silent only controls whether they
				// are reported.
				if (!silent)
					AgentShim.handleError("Error: PPAbstractTracer" + " a problem occurred while getting signature of method: " + methodName + " at probe point: " + probeInfoStr, t);
				return null;
			}
			
			//if we didn't find the method, just quit..
			if (ret_Renamed == null)
			{
				// A null result from getMethod is treated like a lookup failure, and silent
				// suppresses its report in the same way.
				if (!silent)
					AgentShim.handleError("Error: PPAbstractTracer no " + methodName + " method found", null);
				return null;
			}
			return ret_Renamed;
		}
	}
}
