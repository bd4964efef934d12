/*
 * Keeps one process-wide writer. The first agent given to the factory is stored, and later calls
 * return that same instance whatever agent they pass.
 */
using System.Reflection.Emit;
using com.melsabex.introscope.agent;

namespace com.melsabex.introscope.api.instrument
{
	public class ClassRedefinitionWriter
	{	 
		private IAgent fAgent;		
		private static ClassRedefinitionWriter instance;

		public ClassRedefinitionWriter(IAgent agent)
		{
			fAgent = agent;
		}
	 
		public static ClassRedefinitionWriter getClassRedefinitionWriter(IAgent agent)
		{
			lock(agent)
			{
				if (instance == null)
				{
					instance = new ClassRedefinitionWriter(agent);
				}
				return instance;
			}
		}
	}
}
