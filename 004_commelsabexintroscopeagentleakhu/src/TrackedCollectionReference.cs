/*
 * Gives ATrackedLeakReference a collection's size by reading its Count property through
 * reflection.
 */
using System;
using AttributeListing = com.melsabex.util.properties.AttributeListing;

namespace com.melsabex.introscope.agent.leakhunter
{
	public sealed class TrackedCollectionReference : ATrackedLeakReference
	{
		
		public TrackedCollectionReference() : base()
		{
		}
		
		
		override protected internal int getTrackedObjectSize(System.Object trackedObject)
		{
			// GetProperty matches both the name and the int type, so only an int-typed Count is
			// found.
			System.Reflection.PropertyInfo m = trackedObject.GetType().GetProperty("Count", typeof(int));
			int trackedObjectSize = (int) m.GetValue(trackedObject, null);
			return trackedObjectSize;
		}
		
	}
}
