/*
 * Declares a class loader subtype that only its own code can construct, passing a System.Type
 * through to the aliased ClassLoader base.
 */
using System;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.util.properties;
using ClassLoader = com.melsabex.dotnetglue.java.lang.ClassLoaderGlue;
using Console = System.Console;
using Type = System.Type;

namespace com.melsabex.util.extension
{
    public class EagerAllPermissionsClassLoader : ClassLoader 
    {
        private EagerAllPermissionsClassLoader(System.Type type) : base(type) {}

        public static void setProperties(IndexedProperties properties)
        {
        }
    }
}
