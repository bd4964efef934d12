/*
 * Declares one contract for runtime helpers: string interning, looking up an app domain's
 * assemblies, resolving a method from a module token, thread and thread-pool control, certificate
 * verification and building field getters.
 */
using System;
using System.Reflection;
using System.Web;
using System.Security.Cryptography.X509Certificates;

namespace com.melsabex.compat
{
	public interface IDotnetSystemUtils
	{
		string Intern(string s);
		/// <summary>
		/// The result is typed object, the same type GetLoadedAssembliesForDomain takes as its
		/// argument.
		/// </summary>
		object GetCurrentAppDomain();
		Assembly[] GetLoadedAssembliesForDomain(object appDomain);
		MethodBase ResolveMethod(Module module, int token);
		void ThreadInterrupt(System.Threading.Thread t);
		void ThreadPoolGetMinThreads(out int workerThreads, out int portThreads);
		void ThreadPoolGetMaxThreads(out int workerThreads, out int portThreads);
		void ThreadPoolGetAvailableThreads(out int workerThreads, out int portThreads);
		bool Verify(X509Certificate cert);
		Func<object,T> GenerateGetter<T>(FieldInfo field);
	}
}
