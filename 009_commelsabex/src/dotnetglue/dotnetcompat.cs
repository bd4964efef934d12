/*
 * Supplies helpers that throw for unimplemented or untested paths, and static events through which
 * callers can resolve assemblies and react to process exit. The static constructor of LoaderCompat
 * hooks the app domain's AssemblyResolve and ProcessExit events, and it runs before the first
 * access to any static member of that class, including subscribing to its events.
 */
using System;
using System.Reflection;
namespace com.melsabex.dotnetglue {
	public class AssertionGlue {
		public class UnimplementedExceptionGlue : System.SystemException {
			public UnimplementedExceptionGlue() : base() {
			}
			
			public UnimplementedExceptionGlue(string message) : base(message) {
			}
		}
		const bool sPrintToConsole = false;
		private static void printUnimplemented(String message) {
		}
		
		private static void printUntested(String message) {
		}
		
		public static void log_unimplemented(string message) {
			printUnimplemented(message);
		}
		
		public static void unimplemented(string message) {
			printUnimplemented(message);
			// Unlike log_unimplemented, this throws, so the caller does not continue past the
			// call.
			throw new UnimplementedExceptionGlue(message);
		}
		
		public static void untested(string message) {
			printUntested(message);
			throw new UnimplementedExceptionGlue(message);
		}
	}
	
	public static class LoaderCompat {
		public delegate Assembly ResolveCompatHandler(AssemblyName requestedAssembly,Assembly requestingAssembly);
		public static event ResolveCompatHandler ResolvingAssembly;
		
		public delegate void ShutdownCompatHandler();
		public static event ShutdownCompatHandler OnShutdown;
		
		static LoaderCompat() {
			AppDomain.CurrentDomain.AssemblyResolve += (sender, args) => ResolveAssemblyHandler(null, new AssemblyName(args.Name));
			AppDomain.CurrentDomain.ProcessExit += (sender, args) => UnloadAssemblyHandler(null);
		}
		
		static Assembly ResolveAssemblyHandler(object context,AssemblyName assemblyName) {
			try {
				// The requesting assembly is not passed on, so handlers always receive null for
				// it.
				return ResolvingAssembly(assemblyName,null);
			} catch {
				// Any exception, including the one raised when no handler is subscribed, leaves
				// the assembly unresolved.
				return null;
			}
		} 
		
		static void  UnloadAssemblyHandler(object context) {
			if (OnShutdown != null) {
				OnShutdown();
			}
		}
	}
}
