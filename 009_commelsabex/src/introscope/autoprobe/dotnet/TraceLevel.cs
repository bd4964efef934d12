namespace com.melsabex.introscope.autoprobe.dotnet
{
	/// <summary>Defines what metrics get reported by MethodTracers</summary>
	//
	public struct TraceLevel
	{
		/// <summary>
		/// Returned by getTraceLevel: Method from MethodTracerShim, Params from
		/// ParameterizedTracerShim.
		/// </summary>
		public static readonly int None = 0;
		public static readonly int Method = 1;
		public static readonly int Params = 2;
	}
}
