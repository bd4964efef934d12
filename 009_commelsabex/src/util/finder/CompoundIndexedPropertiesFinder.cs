using com.melsabex.dotnetglue.java.util;

using com.melsabex.wilyassert;
using com.melsabex.util.properties;

namespace com.melsabex.util.finder {
	
	/// <summary>
	/// CompoundIndexedPropertiesFinder asks a sequence of finders in turn
	/// and returns the first properties found.
	/// </summary>
	public class CompoundIndexedPropertiesFinder : IIndexedPropertiesFinder {
		private VectorGlue fFinders;
		
		
		public CompoundIndexedPropertiesFinder() {
			fFinders = new VectorGlue ();
		}
		
		public virtual void addFinder(IIndexedPropertiesFinder finder) {
			// A null finder fails the assertion. Where assertions do not stop execution, the null
			// finder is skipped rather than added.
			Assertion.melsabexAssert(finder != null);
			if (finder != null) {
				fFinders.add (finder);
			}
		}
		
		/// <summary><b>Synchronization:</b> This data is fixed at construction time.
		/// <b>Callers:</b> you must handle any synchronization you may require.</summary>
		public virtual IndexedProperties IIndexedPropertiesFinder_findProperties(IIndexedPropertiesFinderFeedback feedback) {
			// Finders are asked in the order they were added, and the first one to return non-null
			// properties wins. Later finders are not consulted after that.
			EnumerationGlue myFinders = fFinders.elements ();
			IndexedProperties props = null;
			while (myFinders.hasMoreElements ()) {
				IIndexedPropertiesFinder currFinder = (IIndexedPropertiesFinder)myFinders.nextElement ();
				props = currFinder.IIndexedPropertiesFinder_findProperties (feedback);
				if (props != null) {
					break;
				}
			}
			// Returns null when no finders were added or none of them found properties.
			return props;
		}
	}
}
