/*
 * Java Method-style reflection over MethodBase: parameter types come from GetParameters in
 * declaration order. invoke, like ConstructorGlue.newInstance, goes through commonInvoke.
 * getExceptionTypes always returns an empty array, and both setAccessible variants only log that
 * they are unimplemented.
 */
using System;
using System.Reflection;

#pragma warning disable 1591

namespace com.melsabex.dotnetglue.java.lang.reflect
{
    public class MethodGlue
    {
        public static Type[] getParameterTypes(MethodInfo method)
        {
            return MethodGlue.getParameterTypesFromMethodBase(method);
        }

        public static Type[] getExceptionTypes(MethodInfo method)
        {
            return new Type[0];
        }

        public static void setAccessible(MethodInfo method, bool newValue)
        {
            AssertionGlue.log_unimplemented("MethodGlue::setAccessible");
        }

        public static void BASE_setAccessible(MemberInfo member, bool newValue)
        {
            AssertionGlue.log_unimplemented("MethodGlue::BASE_setAccessible");
        }

        public static Type[] getParameterTypesFromMethodBase(MethodBase method) {
            ParameterInfo[] pInfo = method.GetParameters();
            Type[] retVal = new Type[pInfo.Length];

            for (int i=0; i<pInfo.Length; i++) {
                retVal[i] = pInfo[i].ParameterType;
            }
            return retVal;
        }

        public static Object commonInvoke(MethodBase method, Type returnType, Object target, Object[] parameters)
        {
            // A null argument array counts as no arguments.
            Object[] fixedParameters = (parameters == null ? new Object[0] : parameters);

            Type[] parameterTypes = getParameterTypesFromMethodBase(method);

            // This array is sized from the caller's arguments, so passing more arguments than the
            // method declares makes parameterTypes[i] throw IndexOutOfRangeException before the
            // call.
            Object[] realParameters = new Object[fixedParameters.Length];
            for (int i = 0; i < realParameters.Length; i++)
            {
                realParameters[i] = manualUnboxIfNecessary(parameterTypes[i], fixedParameters[i]);
            }

            // A constructor given no target builds a new object, as Java's newInstance does.
            Object result = (target == null && method is ConstructorInfo) ? ((ConstructorInfo) method).Invoke(realParameters) : method.Invoke(target, realParameters);

            // If t is a valuetype, MethodGlue::invoke will get a boxed type, which is not what we need, when we're in the java.lang.reflect realm
            result = manualBoxIfNecessary(returnType, result);

            return result;
        }

        public static Object invoke(MethodInfo method, Object target, Object[] parameters)
        {
            return commonInvoke(method, method.ReturnType, target, parameters);
        }

        /// <summary>
        /// The type is not used: only an IBoxable argument is converted, through
        /// generateDotNetAutoBoxedObject, and anything else is passed on as given.
        /// </summary>
        private static Object manualUnboxIfNecessary(Type type, Object target)
        {
            if (target is IBoxable)
            {
                return ((IBoxable)target).generateDotNetAutoBoxedObject();
            }
            return target;
        }

        /// <summary>
        /// The type is ignored here too; BoxingUtilities.javaCompatibleBox sees only the returned
        /// value.
        /// </summary>
        private static Object manualBoxIfNecessary(Type type, Object target)
        {
            return BoxingUtilities.javaCompatibleBox(target);
        }
    }
}
