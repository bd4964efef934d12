namespace com.melsabex.powerpack.webservices.dotnet
{
	using System;
	using System.Reflection;
    using com.melsabex.util;
    using com.melsabex.util.feedback;
    using com.melsabex.introscope.agent;
	using com.melsabex.introscope.spec.server.transactiontrace;
	using Module = com.melsabex.util.feedback.Module;

	public class WSMUtils : KConstants
	{    
		private static Module kModule = new Module("SPM");
        private static GUIDGenerator sGlobalIDGenerator = GUIDGenerator.getInstance();

		public static Module getModule()
		{
			return kModule;
		}
		
		/* 
		 *	This function is used to execute a static method on a given class object.
		 *	This avoids a compiled dependency on the class methods.
		*/
		public static Object invokeMethodOnClass(Type clazz, String methodName)
		{
			// Empty type and argument arrays select the overload with no parameters.
			return invokeMethodOnClass( clazz, methodName, new Type[]{}, new Object[]{} );
		}

		/* 
		 *	This function is used to execute a static method on a given class object.
		 *	Arguments can also be provided.
		 *	This avoids a compiled dependency on the class methods.
		*/
		public static Object invokeMethodOnClass(Type clazz, String methodName, Type[] parameterTypes, Object[] args)
		{
            // GetMethod returns null when nothing matches, so a wrong name or signature fails at
            // Invoke with NullReferenceException. Exceptions from the target arrive wrapped in
            // TargetInvocationException.
            MethodInfo methodInfo = clazz.GetMethod(methodName, parameterTypes);
			// A null target means only static methods can be called; an instance method throws
			// TargetException.
			return (Object)methodInfo.Invoke(null, args);
		}

		/*
		 *	This function is used to execute a method on a given object. 
		 *	Arguments can also be provided.
		 *	This avoids a compiled dependency on the object methods.
		 *
		*/
		public static Object invokeMethodOnObject(Object object_Renamed, String methodName, Type[] parameterTypes, Object[] args)
		{
            Type clazz = object_Renamed.GetType();
            MethodInfo methodInfo = clazz.GetMethod(methodName, parameterTypes);
			// The lookup uses the runtime type, so public methods declared on derived classes are
			// found too.
			return (Object)methodInfo.Invoke(object_Renamed, args);
		}

		/*
		 *	This function is used to execute a method on a given object. 
		 *	This avoids a compiled dependency on the object methods.
		 *
		*/
		public static Object invokeMethodOnObject(Object object_Renamed, String methodName)
		{
            return invokeMethodOnObject(object_Renamed, methodName, new Type[]{},new Object[]{});
		}
		
		/*
		 * This function is used to get the value of a field from an object
		 */
		 public static Object getField(Object object_Renamed, String fieldName)
		{
			Type clazz = object_Renamed.GetType();
			// Searches only fields declared on or inherited as visible by the runtime type; a
			// private field of a base class is not found this way, which is why
			// getFieldFromBaseType exists.
			FieldInfo fieldValue = clazz.GetField(fieldName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
			return (Object)fieldValue.GetValue(object_Renamed);
		}
		
		
		/*
		 * This function is used to get the value of a field from an object
		 */
		 public static Object getFieldFromBaseType(Object object_Renamed, String fieldName)
		{
			// Looks exactly one level up; a field two or more levels up is not found and fails as
			// null.
			Type clazz = object_Renamed.GetType().BaseType;
			FieldInfo fieldValue = clazz.GetField(fieldName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
			return (Object)fieldValue.GetValue(object_Renamed);
		}
		
		public static String getGlobalUniqueID()
		{
			return sGlobalIDGenerator.generateKey();
		}

		public static IAgent getAgent()
		{
			return com.melsabex.introscope.agent.AgentShim.getAgent();
		}

		public static IModuleFeedbackChannel getAgentLogger()
		{
			return getAgent().IAgent_getModuleFeedback();
		}

		/// <summary>
		/// Splits on the first "=", e.g. "a=b=c" appends "a" to key and "b=c" to value. Without
		/// "=", both builders stay unchanged.
		/// </summary>
		public static void getKeyAndValue(String context,System.Text.StringBuilder key,System.Text.StringBuilder value_Renamed)
		{
			int index = context.IndexOf("=");
			if(index != -1)
			{
				key.Append(context.Substring(0,index));
				value_Renamed.Append((context.Substring(index+1)));
			}
		}

		public static IModuleFeedbackChannel getLogger()
		{
			return WSMUtils.getAgent().IAgent_getModuleFeedback();
		}
				
		/**
		 * This method replaces the illegal resource name characters
		 * by the replacement character and return the resource safe string.
		*/
		public static String formatToBeResourceSafe(String value_Renamed)
		{
			// Each illegal resource character is replaced with the replacement character so the
			// value can be used in a resource name.
			return StringUtils.replaceIllegalChars(value_Renamed,KConstants.kIllegalResourceChars,KConstants.kResourceReplacementChar);
		}
	}
}
