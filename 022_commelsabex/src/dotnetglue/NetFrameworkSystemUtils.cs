/*
 * Exposes .NET Framework runtime services through one interface. The only method with logic of its
 * own builds a delegate that reads a field from emitted IL. The other methods pass calls straight
 * to the framework: string interning, app domain and assembly lookup, method-token resolution,
 * thread interruption, thread pool counts and certificate checks. No state is shared, so the
 * methods can be called in any order.
 */
namespace com.melsabex.dotnetglue {
    using com.melsabex.compat;
    using System;
    using System.Reflection;
    using System.Reflection.Emit;
    using System.Threading;
    using System.Web;
    using System.Security.Cryptography.X509Certificates;

    internal class NetFrameworkSystemUtils : IDotnetSystemUtils {

        public Func<object, T> GenerateGetter<T>(FieldInfo field) {
            try {
                Type type = field.DeclaringType;
                Type fieldType = field.FieldType;
                // Owning the dynamic method by the declaring type lets its IL read that type's
                // non-public fields.
                var method = new DynamicMethod("melsabex_Get_" + field.Name, typeof(T), new[] { typeof(object) }, type);
                var il = method.GetILGenerator();
                il.Emit(OpCodes.Ldarg_0);
                if (type.IsValueType) {
                    // Unbox yields the address of the boxed struct, which ldfld accepts in place
                    // of an object reference.
                    il.Emit(OpCodes.Unbox, type);
                } else {
                    il.Emit(OpCodes.Castclass, type);
                }
                il.Emit(OpCodes.Ldfld, field);
                // Boxing happens only when a struct field is returned as a reference type, e.g. an
                // int field read through Func<object, object>.
                if (fieldType.IsValueType && !typeof(T).IsValueType) {
                    il.Emit(OpCodes.Box, fieldType);
                }
                il.Emit(OpCodes.Ret);
                return (Func<object, T>)method.CreateDelegate(typeof(Func<object, T>));
            } catch (Exception) {
                return null;
            }
        }

        public string Intern(String s) {
            return string.Intern(s);
        }

        public Object GetCurrentAppDomain() {
            return AppDomain.CurrentDomain;
        }

        public Assembly[] GetLoadedAssembliesForDomain(Object appDomain) {
            AppDomain domain = appDomain as AppDomain;
            // A null or non-AppDomain argument falls back to the current domain.
            if (domain == null) {
                domain = AppDomain.CurrentDomain;
            }
            return domain.GetAssemblies();
        }

        public MethodBase ResolveMethod(Module module, int token) {
            return module.ResolveMethod(token);
        }

        public void ThreadInterrupt(Thread t) {
            t.Interrupt();
        }

        public void ThreadPoolGetMinThreads(out int workerThreads, out int portThreads) {
            System.Threading.ThreadPool.GetMinThreads(out workerThreads, out portThreads);
        }
        
        public void ThreadPoolGetMaxThreads(out int workerThreads, out int portThreads) {
            System.Threading.ThreadPool.GetMaxThreads(out workerThreads, out portThreads);
        }
        
        public void ThreadPoolGetAvailableThreads(out int workerThreads, out int portThreads) {
            System.Threading.ThreadPool.GetAvailableThreads(out workerThreads, out portThreads);
        }

        public bool Verify(X509Certificate cert) {
            X509Certificate2 cert2 = new X509Certificate2(cert);
            return cert2.Verify();
        }
    }
}
