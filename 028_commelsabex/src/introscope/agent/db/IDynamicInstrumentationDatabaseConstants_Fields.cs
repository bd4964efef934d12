/*
 * Holds database table names for class, method, method-trace, method-call and directive records as
 * static read-only strings.
 */
namespace com.melsabex.introscope.agent.db {
	//refactored out from IDynamicInstrumentationDatabaseWriter (because C#)
	public struct IDynamicInstrumentationDatabaseConstants_Fields
	{
		public static readonly string kClassTable = "class";
		public static readonly string kMethodTable ="method";
		public static readonly string kMethodTraceTable ="method_trace";
		public static readonly string kMethodCallTable ="methodcall";
		public static readonly string kDirectiveTable ="directive";
	}
}
