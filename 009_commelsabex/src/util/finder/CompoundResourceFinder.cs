using com.melsabex.dotnetglue.java.util;
using com.melsabex.wilyassert;
using com.melsabex.util.resource;

namespace com.melsabex.util.finder {
	
	/// <summary>
	/// A compound ResourceFinder.
	/// You can use it to create a sequence of resource finders;
	/// the first resource found is returned.
	/// </summary>
	public class CompoundResourceFinder : IResourceFinder {
		private VectorGlue fFinders;
		
		
		public CompoundResourceFinder() {
			fFinders = new VectorGlue ();
		}
		
		public virtual void addResourceFinder(IResourceFinder finder) {
			// A null finder fails the assertion. Where assertions do not stop execution, the null
			// finder is skipped rather than added.
			Assertion.melsabexAssert(finder != null);
			if (finder != null) {
				fFinders.add (finder);
			}
		}
		
		/// <summary><b>Synchronization:</b> This data is fixed at construction time.
		/// <b>Callers:</b> you must handle any synchronization you may require.</summary>
		public virtual IResource IResourceFinder_findResource(IResourceFinderFeedback feedback) {
			// Finders are tried in the order they were added, and the search stops at the first
			// non-null resource. The result is null when the list is empty or nothing is found.
			EnumerationGlue myFinders = fFinders.elements ();
			IResource resource = null;
			while (myFinders.hasMoreElements ()) {
				IResourceFinder currFinder = (IResourceFinder)myFinders.nextElement ();
				resource = currFinder.IResourceFinder_findResource (feedback);
				if (resource != null) {
					break;
				}
			}
			return resource;
		}
	}
}
