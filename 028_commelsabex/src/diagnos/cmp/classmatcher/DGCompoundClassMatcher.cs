/*
 * Holds a growable list of child matchers and accepts a class when any child accepts it. Children
 * are checked in insertion order and the search stops at the first hit. A flag guards each match
 * query against re-entry: if a child leads back into this same compound, the nested call returns
 * the default answer instead of recursing. A second flag detects cycles while the list is turned
 * into an immutable matcher, and that path throws rather than returning.
 */
using System;

using com.melsabex.dotnetglue.java.util;
using com.melsabex.util;
using com.melsabex.util.classfile;

using com.melsabex.introscope.agent.transformer.dynamic;

namespace com.melsabex.diagnos.cmp.classmatcher {
	public class DGCompoundClassMatcher : IClassMatcher {
		public DGCompoundClassMatcher()
			: base() {
			fMatchers = new ArrayListGlue();
			fMatchInProgress = false;
			fImmutableCreationInProgress = false;
		}

		/// <summary>
		/// No duplicate check is made, so the same matcher can be added more than once and will be
		/// asked again.
		/// </summary>
		public virtual void addClassMatcher( IClassMatcher matcher ) {
			fMatchers.add( matcher );
		}
		
		public virtual IteratorGlue getClassMatchers() {
			return fMatchers.iterator();
		}

		public virtual int size() {
			return fMatchers.size();
		}

		private bool isMatchInProgress() {
			return fMatchInProgress;
		}

		private void setMatchInProgress( bool matchInProgress ) {
			fMatchInProgress = matchInProgress;
		}
		
		/// <summary>
		/// With an empty list, or when re-entered during a match, this returns false.
		/// </summary>
		public virtual bool IClassMatcher_matches(IModeledClass cls) {
			if ( isMatchInProgress() == false ) {
				setMatchInProgress( true );
				try {
					for ( int i=0; i<fMatchers.size(); i++ ) {
						IClassMatcher matcher = (IClassMatcher) fMatchers.getValue( i );
						if ( matcher.IClassMatcher_matches( cls ) ) {
							return true;
						}
					}
				}
				finally {
					setMatchInProgress( false );
				}
			}
			return false;
		}

		/// <summary>
		/// An empty compound reports name matching as supported. During re-entry the list is
		/// normally non-empty, so the call returns false.
		/// </summary>
		public virtual bool IClassMatcher_supportsNameMatching() {
			if ( isMatchInProgress() == false ) {
				setMatchInProgress( true );
				try {
					for ( int i=0; i<fMatchers.size(); i++ ) {
						IClassMatcher matcher = (IClassMatcher) fMatchers.getValue( i );
						if ( matcher.IClassMatcher_supportsNameMatching() ) {
							return true;
						}
					}
				}
				finally {
					setMatchInProgress( false );
				}
			}
			return size() == 0;
		}
		
		/// <summary>
		/// Only children that support name matching are asked. A child such as an annotation or
		/// inheritance matcher is skipped, which keeps its forced false answer from deciding the
		/// result.
		/// </summary>
		public virtual bool IClassMatcher_matches( IClassName className ) {
			if ( isMatchInProgress() == false ) {
				setMatchInProgress( true );
				try {
					for ( int i=0; i<fMatchers.size(); i++ ) {
						IClassMatcher matcher = (IClassMatcher) fMatchers.getValue( i );
						if ( matcher.IClassMatcher_supportsNameMatching() ) {
							if ( matcher.IClassMatcher_matches( className ) ) {
								return true;
							}
						}
					}
				}
				finally {
					setMatchInProgress( false );
				}
			}
			return false;
		}

		/// <summary>
		/// Reaching this method again while it is still building means a child refers back to this
		/// compound, so it throws instead of looping forever. The finally block clears the flag on
		/// every exit, including the early return.
		/// </summary>
		public virtual IClassMatcher IClassMatcher_generateImmutableMatcher()
		{
			if ( fImmutableCreationInProgress )
			{
				throw new SystemException( "detected a cycle in the class matchers" );
			}
			fImmutableCreationInProgress = true;
			try
			{
				// A single child is unwrapped and its own immutable form is returned, so no
				// wrapper is built. For example, a compound holding one exact matcher yields that
				// exact matcher itself.
				if ( fMatchers.size() == 1 )
				{
					return ( ( IClassMatcher ) fMatchers.getValue( 0 ) ).IClassMatcher_generateImmutableMatcher();
				}

				IClassMatcher[] immutables = new IClassMatcher[fMatchers.size()];

				for ( int i = 0; i < fMatchers.size(); ++i )
				{
					IClassMatcher matcher = ( IClassMatcher ) fMatchers.getValue( i );
					immutables[i] = matcher.IClassMatcher_generateImmutableMatcher();
				}

				return new FixedCompoundClassMatcher( immutables );
			}
			finally
			{
				fImmutableCreationInProgress = false;
			}


		}
		
		/// <summary>
		/// Child hashes are summed, so the result does not depend on the order of the children.
		/// Equal lists therefore give equal hashes whatever checker Equals uses.
		/// </summary>
		public override int GetHashCode() {
			int result = 17;
			int sum = 0;

			IteratorGlue thisIterator = fMatchers.iterator();
			while ( thisIterator.hasNext() ) {
				Object obj = thisIterator.next();
				sum += obj.GetHashCode();
			}

			result = HashCodeUtils.accumulateHashCode( result, sum );
			return result;
		}
		
		public override bool Equals(Object obj) {
			if ( obj is DGCompoundClassMatcher ) {
				DGCompoundClassMatcher casted = (DGCompoundClassMatcher) obj;
				return CollectionEquivalenceCheckers.listsAreEquivalent( fMatchers, casted.fMatchers);
			}
			return false;
		}

		public virtual string[] getMatcherKeys()
		{
			return IClassMatcher_Fields.kAllKeys;
		}

		ListGlue fMatchers;
		bool fMatchInProgress;  
		bool fImmutableCreationInProgress;
	}
}
