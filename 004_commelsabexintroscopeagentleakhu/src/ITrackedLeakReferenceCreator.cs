/*
 * Declares a factory method that wraps an object in an ITrackedLeakReference.
 */
using System;
namespace com.melsabex.introscope.agent.leakhunter
{
	
	public interface ITrackedLeakReferenceCreator
	{
		
		ITrackedLeakReference createReference(System.Object trackedObject);
	}
}
