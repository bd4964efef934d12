using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Web.Hosting;

namespace com.melsabex.dotnetglue
{
	/// <summary>
	/// Runtime calls that differ between .NET Framework and .NET Core, in their .NET Framework
	/// form. (The services of <see cref="com.melsabex.compat.IDotnetSystemUtils"/> are another
	/// set; none of these is among them.)
	/// </summary>
	public static class CoreCompat
	{
		/// <summary>The culture of the current thread.</summary>
		public static CultureInfo CurrentCulture
		{
			get { return CultureInfo.CurrentCulture; }
		}

		/// <summary>The culture of the given thread.</summary>
		public static CultureInfo GetCurrentCulture(Thread thread)
		{
			return thread.CurrentCulture;
		}

		/// <summary>The system's default (ANSI) encoding.</summary>
		public static Encoding EncodingDefault()
		{
			return Encoding.Default;
		}

		/// <summary>Case-insensitive string equality (culture-invariant); two nulls are equal.</summary>
		public static bool IEqual(string a, string b)
		{
			return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>A writer on the file, appending or replacing it.</summary>
		public static StreamWriter NewStreamWriter(string path, bool append)
		{
			return new StreamWriter(path, append);
		}

		/// <summary>Whether the type is an interface.</summary>
		public static bool IsInterface(Type type)
		{
			return type.IsInterface;
		}

		/// <summary>Whether the type is primitive.</summary>
		public static bool IsPrimitive(Type type)
		{
			return type.IsPrimitive;
		}

		/// <summary>Whether the type is a value type.</summary>
		public static bool IsValueType(Type type)
		{
			return type.IsValueType;
		}

		/// <summary>Whether the type is nested and public.</summary>
		public static bool IsNestedPublic(Type type)
		{
			return type.IsNestedPublic;
		}

		/// <summary>Whether the type is nested and private.</summary>
		public static bool IsNestedPrivate(Type type)
		{
			return type.IsNestedPrivate;
		}

		/// <summary>Whether the type is nested and protected internal.</summary>
		public static bool IsNestedFamORAssem(Type type)
		{
			return type.IsNestedFamORAssem;
		}

		/// <summary>The base type, or null for object and interfaces.</summary>
		public static Type GetBaseType(Type type)
		{
			return type.BaseType;
		}

		/// <summary>The assembly that defines the type.</summary>
		public static Assembly GetAssembly(Type type)
		{
			return type.Assembly;
		}

		/// <summary>The module that defines the type.</summary>
		public static Module GetModule(Type type)
		{
			return type.Module;
		}

		/// <summary>The type the member was obtained from.</summary>
		public static Type GetReflectedType(MemberInfo member)
		{
			return member.ReflectedType;
		}

		/// <summary>The agent's own assembly.</summary>
		public static Assembly GetExecutingAssembly()
		{
			return Assembly.GetExecutingAssembly();
		}

		/// <summary>The assemblies loaded in the current application domain.</summary>
		public static Assembly[] GetCurrentDomainAssemblies()
		{
			return AppDomain.CurrentDomain.GetAssemblies();
		}

		/// <summary>The friendly name of the current application domain.</summary>
		public static string GetAppDomainFriendlyName()
		{
			return AppDomain.CurrentDomain.FriendlyName;
		}

		/// <summary>The name of the process's entry assembly, or null when there is none (as under ASP.NET).</summary>
		public static AssemblyName EntryAssemblyName()
		{
			Assembly entry = Assembly.GetEntryAssembly();
			return entry == null ? null : entry.GetName();
		}

		/// <summary>The major version of the runtime (4 for .NET Framework 4.x).</summary>
		public static int GetCLRVersion()
		{
			return Environment.Version.Major;
		}

		/// <summary>The operating system's version text.</summary>
		public static string GetOSVersion()
		{
			return Environment.OSVersion.ToString();
		}

		/// <summary>False: this is the .NET Framework build.</summary>
		public static bool IsRuntimeCore()
		{
			return false;
		}

		/// <summary>
		/// Whether the application is going away: its domain unloading, the process exiting, or
		/// the ASP.NET host shutting the application down.
		/// </summary>
		public static bool IsAppUnloadingStarted()
		{
			return AppDomain.CurrentDomain.IsFinalizingForUnload() || Environment.HasShutdownStarted || HostingEnvironment.ShutdownReason != System.Web.ApplicationShutdownReason.None;
		}

		/// <summary>The frames of the caller's stack, the caller first.</summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static StackFrame[] GetStackFrames()
		{
			return new StackTrace(1, false).GetFrames();
		}

		/// <summary>
		/// Java's <c>InetAddress.getByName</c>: the address written in <paramref name="host"/>, or
		/// the first one it resolves to.
		/// </summary>
		public static IPAddress GetAddress(string host)
		{
			IPAddress address;
			if (host != null && IPAddress.TryParse(host, out address))
			{
				return address;
			}
			return GetAddressList(host)[0];
		}

		/// <summary>Every address the host resolves to ("localhost" for null or empty).</summary>
		public static IPAddress[] GetAddressList(string host)
		{
			return com.melsabex.compat.Dns.GetHostAddresses(host);
		}

		/// <summary>
		/// Java's <c>InetAddress.getHostName</c>: the name the address resolves back to, or the
		/// address text when the lookup fails.
		/// </summary>
		public static string GetHostName(IPAddress address)
		{
			try
			{
				return System.Net.Dns.GetHostEntry(address).HostName;
			}
			catch (Exception)
			{
				return address.ToString();
			}
		}

		/// <summary>The DNS entry of a host name or address text.</summary>
		public static IPHostEntry GetHostEntry(string hostNameOrAddress)
		{
			return System.Net.Dns.GetHostEntry(hostNameOrAddress);
		}

		/// <summary>The DNS entry of an address.</summary>
		public static IPHostEntry GetHostEntry(IPAddress address)
		{
			return System.Net.Dns.GetHostEntry(address);
		}
	}

	/// <summary>
	/// Traces of the compatibility layer: written to the trace listeners (not the console), so
	/// they cost nothing unless a listener is configured.
	/// </summary>
	public static class CompatLog
	{
		/// <summary>Writes the message to the trace listeners.</summary>
		public static void Log(string message)
		{
			Trace.WriteLine(message, "melsabex.compat");
		}
	}
}
