/*
 * Wraps .NET runtime calls behind one instance: string interning, app-domain and loaded-assembly
 * lookup, metadata-token method resolution, thread interruption, thread-pool counts and
 * certificate verification. The methods keep no shared state and need no call order.
 * GenerateGetter emits IL at run time to build a compiled delegate that reads one field from an
 * instance passed as object.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Diagnostics.Tracing;

namespace com.melsabex.compat
{
    public class NetCore2SystemUtils : IDotnetSystemUtils
    {
        public string Intern(string s)
        {
            return string.Intern(s);
        }

        public object GetCurrentAppDomain()
        {
            return AppDomain.CurrentDomain;
        }

        public Assembly[] GetLoadedAssembliesForDomain(object appDomain)
        {
            // A null argument, or one that is not an AppDomain, falls back to the current domain
            // instead of throwing.
            AppDomain domain = appDomain as AppDomain;
            if (domain == null)
            {
                domain = AppDomain.CurrentDomain;
            }

            return domain.GetAssemblies();
        }

        public MethodBase ResolveMethod(Module module, int token)
        {
            return module.ResolveMethod(token);
        }

        public void ThreadInterrupt(Thread t)
        {
            t.Interrupt();
        }

        public void ThreadPoolGetMinThreads(out int workerThreads, out int portThreads)
        {
            ThreadPool.GetMinThreads(out workerThreads, out portThreads);
        }

        public void ThreadPoolGetMaxThreads(out int workerThreads, out int portThreads)
        {
            ThreadPool.GetMaxThreads(out workerThreads, out portThreads);
        }

        public void ThreadPoolGetAvailableThreads(out int workerThreads, out int portThreads)
        {
            ThreadPool.GetAvailableThreads(out workerThreads, out portThreads);
        }

        public bool Verify(System.Security.Cryptography.X509Certificates.X509Certificate cert)
        {
            // Verify exists only on X509Certificate2, so the base certificate is copied into one
            // first.
            X509Certificate2 cert2 = new X509Certificate2(cert);
            return cert2.Verify();
        }

        public Func<object,T> GenerateGetter<T>(FieldInfo field)
        {
            try
            {
                var type = field.DeclaringType;
                var retType = field.FieldType;
                // The dynamic method takes a single object argument and returns T.
                var method = new DynamicMethod("melsabex_Get_" + field.Name, typeof(T), new Type[] { typeof(object) });
                var gen = method.GetILGenerator();
                gen.Emit(OpCodes.Ldarg_0);
                // ldfld on a value type needs the unboxed pointer, while reference types need a
                // castclass, which throws at call time for instances of other types.
                if (type.IsValueType)
                {
                    gen.Emit(OpCodes.Unbox, type);
                } else
                {
                    gen.Emit(OpCodes.Castclass, type);
                }
                gen.Emit(OpCodes.Ldfld, field);
                // Boxing applies only when a value-type field is read into a reference T, for
                // example an int field read through Func<object,object>.
                if (retType.IsValueType && !typeof(T).IsValueType)
                {
                    gen.Emit(OpCodes.Box, retType);
                }
                gen.Emit(OpCodes.Ret);
                return (Func<object,T>) method.CreateDelegate(typeof(Func<object, T>));
            } catch (Exception)
            {
                return null;
            }
        }
    }
}
