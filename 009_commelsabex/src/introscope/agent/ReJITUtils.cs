/*
 * Thin static wrappers over a native profiler library called through P/Invoke. They add dynamic
 * directives, reload directives, ask whether re-JIT is supported, request re-JIT of one method and
 * query a request's status. Strings are marshalled as UTF-16 wide strings, and the native integer
 * results are returned unchanged for the caller to interpret.
 */
using System.Reflection;
using System.Runtime.InteropServices;

namespace com.melsabex.introscope.agent
{
	public class ReJITUtils
	{
	    [DllImport("wily.NativeProfiler.dll", EntryPoint = "Native_AddDynamicDirective")]
	    private extern static void Native_AddDynamicDirective([In][MarshalAs(UnmanagedType.LPWStr)] string moduleName);
	    [DllImport("wily.NativeProfiler.dll", EntryPoint = "Native_SupportsReJIT")]
	    private extern static bool Native_SupportsReJIT();
	    [DllImport("wily.NativeProfiler.dll", EntryPoint = "Native_RequestReJIT")]
	    private extern static int Native_RequestReJIT([In][MarshalAs(UnmanagedType.LPWStr)] string moduleName, [In][MarshalAs(UnmanagedType.LPWStr)] string assemblyName, [In] int methodToken);
	    [DllImport("wily.NativeProfiler.dll", EntryPoint = "Native_GetReJITStatus")]
	    private extern static int Native_GetReJITStatus(int batchId);
	    [DllImport("wily.NativeProfiler.dll", EntryPoint = "Native_ReloadDirectives")]
	    private extern static void Native_ReloadDirectives(bool block);
	    public static void AddDynamicDirective(string directive)
	    {
			Native_AddDynamicDirective(directive);
	    }
	    public static bool SupportsReJIT()
	    {
			return Native_SupportsReJIT();
	    }
	    public static int RequestReJIT(MethodBase method)
	    {
			// The native side identifies a method by its module's full path, its assembly's simple
			// name and its metadata token, which is unique only within that module.
			string moduleName = method.Module.FullyQualifiedName;
			string assemblyName = method.Module.Assembly.GetName().Name;
			return Native_RequestReJIT(moduleName, assemblyName, method.MetadataToken);	
	    }
	    public static int GetReJITStatus(int batchId)
	    {
			return Native_GetReJITStatus(batchId);
	    }
	    public static void ReloadDirectives(bool block)
	    {
			Native_ReloadDirectives(block);
	    }
	}
}
