/*
 * Declares a check that decides from time, size and object whether it leaks.
 */
using System;
namespace com.melsabex.introscope.agent.leakhunter
{
	
	public interface IPotentialLeakDetector
	{
		
		bool IPotentialLeakDetector_hasLeak(long nowInMillis, int size, System.Object trackedObject);
	}
}
