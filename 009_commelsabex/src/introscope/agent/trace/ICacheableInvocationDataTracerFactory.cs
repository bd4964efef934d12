namespace com.melsabex.introscope.agent.trace
{
    /// <summary>
    /// A tracer factory that states which parts of its output can be cached.
    /// </summary>
    public interface ICacheableInvocationDataTracerFactory : ITracerFactory
	{
		/// <summary> Can cache invocation data</summary>
		bool canCacheInvocationData();

		/// <summary> Can cache tracer instances</summary>
		bool canCacheTracerInstances();

		/// <summary>
		/// Whether component names can be cached.
		/// </summary>
		bool canCacheComponentNames();
	}
}
