/*
 * Maps Java Constructor calls onto ConstructorInfo through MethodGlue. newInstance passes the
 * declaring type as the return type and a null target, so commonInvoke builds a new object.
 * setAccessible only calls AssertionGlue.unimplemented.
 */
using System;
using System.Reflection;

#pragma warning disable 1591

namespace com.melsabex.dotnetglue.java.lang.reflect
{
    public class ConstructorGlue
    {
        public static Type[] getParameterTypes(ConstructorInfo method) {
            return MethodGlue.getParameterTypesFromMethodBase(method);
        }

        public static void setAccessible(ConstructorInfo method, bool newValue)
        {
            AssertionGlue.unimplemented("ConstructorGlue::setAccessible");
        }

        public static Object newInstance(ConstructorInfo constructor, Object[] parameters)
        {
            // generateDotNetAutoboxedObject is simply for check and unboxing if necessary (and finding it's already been unboxed)
            return MethodGlue.commonInvoke(constructor, constructor.DeclaringType, null, parameters);
        }
    }
}
