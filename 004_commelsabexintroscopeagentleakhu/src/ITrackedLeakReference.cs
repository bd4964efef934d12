using WeakReferenceGlue = com.melsabex.dotnetglue.java.lang.reference.WeakReferenceGlue;

namespace com.melsabex.introscope.agent.leakhunter
{
	/// <summary>
	/// A tracked reference holds only a weak reference, so tracking never keeps the watched object
	/// alive.
	/// </summary>
	public interface ITrackedLeakReference
	{
		/// <summary> Set the reference to the tracked object.
		/// 
		/// </summary>
		/// <param name="reference">A weak reference to the object to be tracked.
		/// </param>
		void ITrackedLeakReference_setReference(WeakReferenceGlue reference);
		
		/// <summary> Get the reference to the tracked object.
		/// 
		/// </summary>
		WeakReferenceGlue ITrackedLeakReference_getReference();
		
		/// <summary> All tracked references must be notified after a tracked object is
		/// created. This allows a tracked reference an opportunity to gather
		/// some useful information about where and when the object was allocated
		/// for future reference.
		/// </summary>
		void ITrackedLeakReference_noticeObjectCreation(System.String allocationClass, System.String allocationMethod, System.String allocationDescriptor);
		
		/// <summary> The tracked leak reference needs to be notified when a tracked object
		/// is assigned to an object field. This allows the Tracked Leak reference
		/// to store information about the field that contains the tracked object.
		/// This could be very important information for debugging memory leaks.
		/// </summary>
		void ITrackedLeakReference_noticeFieldAssignment(System.String fieldClass, System.String fieldName);
		
		/// <summary> Determine if the reference is still valid. A reference may become
		/// invalid if the tracked object has been garbage collected or if the reference
		/// is no longer being tracked.
		/// </summary>
		bool ITrackedLeakReference_isValidReference();
		
		/// <summary> Determine if the reference represents a potential leak.
		/// </summary>
		bool ITrackedLeakReference_isPotentialLeak();
		
		/// <summary> Check for a potential leak, and if the reference is found to represent
		/// a new leak, notify the leak detector.
		/// 
		/// </summary>
		/// <param name="nowInMillis">The current system clock time in milliseconds.
		/// </param>
		void ITrackedLeakReference_checkForLeak(long nowInMillis);
		
		/// <summary> Release all hooks to the tracked object.
		/// 
		/// </summary>
		void ITrackedLeakReference_tearDown();
	}
}
