/*
 * Reads properties and fields of objects by name through reflection, including non-public members,
 * and returns null when an object or member along the way is missing. GetFieldCached speeds up
 * repeated field reads. It emits a small getter with GenerateGetter for each field and keeps it in
 * a per-thread dictionary keyed by declaring type and field name. When generation fails, it falls
 * back to FieldInfo.GetValue. ImplementsNamedType compares full type names along a chain of base
 * types, and EstSizeOf estimates a type's memory footprint and memoizes it in a locked, shared
 * dictionary.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using com.melsabex.dotnetglue;

namespace com.melsabex.util
{
    /// <summary>
    /// Utility methods for retrieving property or field values using reflection
    /// </summary>
    public static class ReflectionUtil
    {
        /// <summary>
        /// Used for every instance lookup here and, with DeclaredOnly, for counting fields in
        /// estFieldsSizeOf.
        /// </summary>
        static BindingFlags instanceBindingFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        /// <summary>
        /// Used only for the first name in GetStaticProperty.
        /// </summary>
        static BindingFlags staticBindingFlags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// Follows a chain of instance property names, starting from the given object.
        /// </summary>
        /// <param name="object">instance object to start with; property</param>
        /// <param name="propertyNames">list of property names to pull, in sequence</param>
        /// <returns>value of last named property test, or null if identified property does not exist</returns>
        public static object GetProperty(object @object, params string[] propertyNames)
        {
            // Each name is resolved on the runtime type of the previous value, so GetProperty(x,
            // "A", "B") yields x.A.B. An empty name list returns the object unchanged.
            for (int i = 0; i < propertyNames.Length; i++)
            {
                // A null intermediate value ends the chain with null, so the caller cannot tell it
                // apart from a missing property.
                if (@object == null)
                {
                    return null;
                }
                Type resultClass = @object.GetType();
                // If a name matches more than one property, such as one hidden with new in a
                // subclass, this lookup throws instead of returning null.
                PropertyInfo p = resultClass.GetProperty(propertyNames[i], instanceBindingFlags);
                if (p == null)
                {
                    return null;
                }
                @object = p.GetValue(@object, null);
            }
            return @object;
        }

        public static object GetPropertyOfType(object @object, Type propertyType, string propertyName)
        {
            if (@object == null)
            {
                return null;
            }
            if (propertyType == null)
            {
                return null;
            }
            Type resultClass = @object.GetType();
            // This overload searches only public properties whose return type is exactly
            // propertyType, so a non-public or differently typed property gives null.
            PropertyInfo p = resultClass.GetProperty(propertyName, propertyType);
            if (p == null)
            {
                return null;
            }
            @object = p.GetValue(@object, null);
            return @object;
        }

        public static object GetStaticProperty(Type type, params string[] propertyNames)
        {
            BindingFlags flags = staticBindingFlags;
            Type t = type;
            object o = null;
            // The first name is read as a static property of the given type. Each later name is
            // read as an instance property of the previous value's runtime type. With an empty
            // name list, the result is null.
            for (int i = 0; i < propertyNames.Length; i++)
            {
                if (i > 0)
                {
                    if (o == null)
                    {
                        return null;
                    }
                    t = o.GetType();
                    flags = instanceBindingFlags;
                }
                PropertyInfo p = t.GetProperty(propertyNames[i], flags);
                if (p == null)
                    return null;
                // On the first pass o is still null, which is the target a static getter expects.
                o = p.GetValue(o, null);
            }
            return o;
        }

        public static object GetField(object @object, string fieldName)
        {
            if (@object == null)
            {
                return null;
            }
            Type resultClass = @object.GetType();
            // Private fields declared on a base class are not found by this lookup, so the result
            // is null for them.
            FieldInfo field = resultClass.GetField(fieldName, instanceBindingFlags);
            if (field == null)
                return null;
            return field.GetValue(@object);
        }

        /// <summary>
        /// Thread local cache of generated field getters, keyed by declaring type and field name.
        /// </summary>
        [ThreadStatic]
        private static Dictionary<string, Func<object, object>> sGetterCache = null;
        private static Dictionary<string, Func<object, object>> GetterCache
        {
            get
            {
                // A [ThreadStatic] field starts out null on each thread, so every thread builds
                // its own dictionary here, and no locking is needed.
                if (sGetterCache == null)
                {
                    sGetterCache = new Dictionary<string, Func<object, object>>();
                }

                return sGetterCache;
            }
        }

        public static object GetFieldCached(object @object, string fieldName)
        {
            if (@object != null)
            {
                Type resultClass = @object.GetType();
                FieldInfo fieldInfo = resultClass.GetField(fieldName, instanceBindingFlags);
                if (fieldInfo != null)
                {
                    // The key uses the field's declaring type, so a field declared on N.A gives
                    // "N.A.x". Subclasses that reach the same field share one entry.
                    StringBuilder cacheKey =
                            new StringBuilder(fieldInfo.DeclaringType.FullName, 256);
                    cacheKey.Append(".");
                    cacheKey.Append(fieldInfo.Name);
                    string key = cacheKey.ToString();

                    Func<object, object> getter = null;
                    // A failed generation is stored as null, so later calls skip emitting and go
                    // straight to FieldInfo.GetValue.
                    if (!GetterCache.TryGetValue(key, out getter))
                    {
                        // With T as object, value-type fields are boxed, so the delegate's result
                        // is always an object.
                        getter = GenerateGetter<object>(fieldInfo);
                        GetterCache[key] = getter;
                    }

                    if (getter != null)
                    {
                        return getter(@object);
                    }
                    else
                    {
                        return fieldInfo.GetValue(@object);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// The object must be an instance of the field's declaring type; otherwise the emitted cast
        /// or unbox throws when the getter runs.
        /// </summary>
        public static object GetFieldCached(object @object, FieldInfo field)
        {
            if (@object != null && field != null)
            {
                StringBuilder cacheKey =
                        new StringBuilder(field.DeclaringType.FullName, 256);
                cacheKey.Append(".");
                cacheKey.Append(field.Name);
                string key = cacheKey.ToString();

                Func<object, object> getter = null;
                if (!GetterCache.TryGetValue(key, out getter))
                {
                    getter = GenerateGetter<object>(field);
                    GetterCache[key] = getter;
                }

                if (getter != null)
                {
                    return getter(@object);
                }
                else
                {
                    return field.GetValue(@object);
                }
            }

            return null;
        }

        public static bool ImplementsNamedType(object obj, string className)
        {
            if (obj != null)
            {
                return ImplementsNamedType(obj.GetType(), className);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Compares className with the exact, case-sensitive FullName of the type and of each type
        /// CoreCompat.GetBaseType yields, stopping at the first null.
        /// </summary>
        public static bool ImplementsNamedType(Type type, string className)
        {
            bool implementsType = false;
            Type currentType = type;

            while (currentType != null)
            {
                if (currentType.FullName == className)
                {
                    implementsType = true;
                    break;
                }
                currentType = CoreCompat.GetBaseType(currentType);
            }
            return implementsType;
        }

        /// <summary>
        /// Shared by all threads and guarded by the lock in EstSizeOf; entries are never removed.
        /// </summary>
        private static readonly Dictionary<Type, long> sEstimatedSizes = new Dictionary<Type, long>();

        /// <summary>
        /// An estimate of the memory one value of the type takes: for a class the object header
        /// and its instance fields (its base classes' too), a reference field counting one
        /// pointer; for a struct or primitive its fields or its own size.
        /// </summary>
        public static long EstSizeOf(Type type)
        {
            // The lock also covers the computation, so concurrent callers for a new type wait for
            // the first result.
            lock (sEstimatedSizes)
            {
                long size;
                if (sEstimatedSizes.TryGetValue(type, out size))
                {
                    return size;
                }
                // Reference types add two pointer sizes for the object header. On 64-bit, a class
                // with one int and one string field gives 16 + 4 + 8 = 28.
                size = type.IsValueType ? estValueSizeOf(type) : 2 * IntPtr.Size + estFieldsSizeOf(type);
                sEstimatedSizes[type] = size;
                return size;
            }
        }

        private static long estValueSizeOf(Type type)
        {
            if (type.IsEnum)
            {
                // An enum counts as its underlying integer type, so a byte-backed enum counts 1.
                type = Enum.GetUnderlyingType(type);
            }
            if (type.IsPrimitive)
            {
                // bool is measured as byte (1) and char as short (2), because Marshal.SizeOf
                // reports their unmanaged marshaling sizes rather than managed ones.
                return type == typeof(IntPtr) || type == typeof(UIntPtr) ? IntPtr.Size : System.Runtime.InteropServices.Marshal.SizeOf(type == typeof(bool) ? typeof(byte) : type == typeof(char) ? typeof(short) : type);
            }
            // Other structs are the plain sum of their fields with no padding, so a struct of a
            // byte and a long counts 9.
            return estFieldsSizeOf(type);
        }

        private static long estFieldsSizeOf(Type type)
        {
            long size = 0;
            // Walks BaseType so inherited fields count; DeclaredOnly keeps each inherited field
            // from being counted again at every level.
            for (Type current = type; current != null; current = current.BaseType)
            {
                foreach (FieldInfo field in current.GetFields(instanceBindingFlags | BindingFlags.DeclaredOnly))
                {
                    // A reference field counts one pointer whatever it refers to. Struct fields
                    // recurse without going through the cache.
                    size += field.FieldType.IsValueType ? estValueSizeOf(field.FieldType) : IntPtr.Size;
                }
            }
            return size;
        }

        /// <summary>
        /// FullName is null for generic type parameters and for generic types containing unbound
        /// parameters.
        /// </summary>
        public static string SafeFullName(this Type t)
        {
            if (t.FullName != null)
                return t.FullName;

            StringBuilder str = new StringBuilder();
            // Builds the name outward from the declaring types. T nested in B, nested in N.A,
            // gives "N.A+B+T", while a type that is not nested gives just its Name.
            for (Type dt = t.DeclaringType; dt != null; dt = dt.DeclaringType)
            {
                str.Insert(0, (dt.DeclaringType == null ? dt.FullName : dt.Name) + "+");
            }
            str.Append(t.Name);
            return str.ToString();
        }

        /// <summary>
        /// Owning the dynamic method by the declaring type lets the emitted code read that type's
        /// private fields. Any failure while emitting or creating the delegate returns null.
        /// </summary>
        public static Func<object, T> GenerateGetter<T>(FieldInfo field)
        {
            try
            {
                var declaringType = field.DeclaringType;
                var fieldType = field.FieldType;

                string tranformerName = "melsabex_Get_" + field.Name;

                var tranformer = new System.Reflection.Emit.DynamicMethod(
                    tranformerName,
                    typeof(T),
                    new[] { typeof(object) },
                    declaringType);

                var generator = tranformer.GetILGenerator();
                // Loads the single object argument.
                generator.Emit(System.Reflection.Emit.OpCodes.Ldarg_0);
                if (declaringType.IsValueType)
                {
                    // Unbox gives a pointer into the boxed struct, and Ldfld reads the field from
                    // there.
                    generator.Emit(System.Reflection.Emit.OpCodes.Unbox, declaringType);
                }
                else
                {
                    // If the argument is not of the declaring type, Castclass throws
                    // InvalidCastException when the getter runs.
                    generator.Emit(System.Reflection.Emit.OpCodes.Castclass, declaringType);
                }
                generator.Emit(System.Reflection.Emit.OpCodes.Ldfld, field);
                // Boxes only when a value-type field is returned as a reference T, such as an int
                // field read as object; otherwise the value is returned as loaded.
                if (fieldType.IsValueType 
                    && !typeof(T).IsValueType)
                {
                    generator.Emit(System.Reflection.Emit.OpCodes.Box, fieldType);
                }
                generator.Emit(System.Reflection.Emit.OpCodes.Ret);

                return (Func<object, T>)tranformer.CreateDelegate(
                    typeof(Func<object, T>));
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
