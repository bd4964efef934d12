using System;

namespace com.melsabex.introscope.agent.trace.facade
{
	public interface IFrameworkFacadeFactory<I> where I : IFrameworkFacade
	{	
		/// <summary>
		/// Wraps the given framework object in a new facade.
		/// </summary>
		I NewInstance(Object frameworkObject);	

		/// <summary>
		/// True when the facade reaches its object through reflection.
		/// </summary>
		bool UsesReflection{get;}
	}
}
