/*
 * Static helpers for the web-service tracing code. They call methods and read fields by name
 * through reflection, reach the agent and its feedback channel, and hand out process-wide unique
 * IDs. They also split "key=value" strings and replace the characters in
 * KConstants.kIllegalResourceChars. The class keeps only two static fields, both created at type
 * initialization, and no per-call state. The reflection helpers look members up on every call.
 * When no member matches, the lookup yields null and the call that follows throws
 * NullReferenceException.
 */
using System;
using System.Text;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.spec.server.transactiontrace;
using com.melsabex.util.feedback;

namespace com.melsabex.powerpack.webservices.dotnet
{
    public class WSMUtils : KConstants
    {
        /// <summary>
        /// Module tag handed out by getModule; it is shared by every caller.
        /// </summary>
        private static Module kModule = new Module("SPM");
        private static GUIDGenerator sGlobalIDGenerator = GUIDGenerator.getInstance();

        public static Module getModule()
        {
            return kModule;
        }

        /// <summary>
        /// The empty Type array selects the overload that takes no parameters, so only a
        /// parameterless public static method matches.
        /// </summary>
        public static Object invokeMethodOnClass(Type clazz, String methodName)
        {
            return invokeMethodOnClass(clazz, methodName, new Type[0], new Object[0]);
        }

        public static Object invokeMethodOnClass(Type clazz, String methodName, Type[] parameterTypes, Object[] args)
        {
            // GetMethod with a Type array matches only public methods with exactly these parameter
            // types. Passing null as the Invoke target works for static methods only; an instance
            // method makes Invoke throw TargetException.
            System.Reflection.MethodInfo method = clazz.GetMethod(methodName, parameterTypes);
            return method.Invoke(null, args);
        }

        public static Object invokeMethodOnObject(Object obj, String methodName, Type[] parameterTypes, Object[] args)
        {
            Type type = obj.GetType();
            // The lookup uses the runtime type of obj, so public methods declared on a derived
            // type are found too. A null obj throws NullReferenceException here.
            System.Reflection.MethodInfo method = type.GetMethod(methodName, parameterTypes);
            return method.Invoke(obj, args);
        }

        public static Object invokeMethodOnObject(Object obj, String methodName)
        {
            return invokeMethodOnObject(obj, methodName, new Type[0], new Object[0]);
        }

        public static Object getField(Object obj, String fieldName)
        {
            Type type = obj.GetType();
            // Finds instance fields of any visibility. Private fields declared on a base class are
            // not returned by this lookup, which is why getFieldFromBaseType exists.
            System.Reflection.FieldInfo field = type.GetField(fieldName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
            return field.GetValue(obj);
        }

        public static Object getFieldFromBaseType(Object obj, String fieldName)
        {
            // Looks exactly one level up. A private field declared two or more levels above the
            // runtime type is still not found.
            Type type = obj.GetType().BaseType;
            System.Reflection.FieldInfo field = type.GetField(fieldName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
            return field.GetValue(obj);
        }

        public static String getGlobalUniqueID()
        {
            return sGlobalIDGenerator.generateKey();
        }

        public static IAgent getAgent()
        {
            return AgentShim.getAgent();
        }

        public static IModuleFeedbackChannel getAgentLogger()
        {
            return getAgent().IAgent_getModuleFeedback();
        }

        /// <summary>
        /// Splits at the first "=" only. For example, "a=b=c" appends "a" to key and "b=c" to
        /// value. With no "=", neither builder changes. With a leading "=", the key is empty.
        /// </summary>
        public static void getKeyAndValue(String context, StringBuilder key, StringBuilder value)
        {
            int separatorIndex = context.IndexOf("=");
            if (separatorIndex != -1)
            {
                key.Append(context.Substring(0, separatorIndex));
                value.Append(context.Substring(separatorIndex + 1));
            }
        }

        public static IModuleFeedbackChannel getLogger()
        {
            return getAgent().IAgent_getModuleFeedback();
        }

        public static String formatToBeResourceSafe(String value)
        {
            // Each character listed in kIllegalResourceChars is swapped for
            // kResourceReplacementChar.
            return com.melsabex.util.StringUtils.replaceIllegalChars(value, KConstants.kIllegalResourceChars, KConstants.kResourceReplacementChar);
        }
    }
}
