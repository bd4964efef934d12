/*
 * Inheritance matcher for classes the runtime can load. A modeled class is tested with
 * isInstanceOf, while a bare name is resolved to a runtime Type and checked for assignability. If
 * the name cannot be resolved, it falls back to the exact-name comparison of its base class.
 */
using System;

using com.melsabex.dotnetglue.java.lang;
using com.melsabex.util.classfile;

using com.melsabex.introscope.agent.transformer.dynamic;

namespace com.melsabex.diagnos.cmp.classmatcher {
	public class DGDynamicInheritedClassMatcher : DGExactClassMatcher, IDynamicClassMatcher {
		public DGDynamicInheritedClassMatcher( IClassName seed )
			: base( seed ) {
		}

		public override bool IClassMatcher_matches( IModeledClass cls ) {
			return cls.isInstanceOf( fClassName );
		}

		/// <summary>
		/// When the class resolves, the named type is loaded with the same class loader as that
		/// class and must be assignable from it. If the named type fails to load, the result is
		/// false. If the class itself does not resolve, the inherited loose name match is used
		/// instead.
		/// </summary>
		public override bool IClassMatcher_matches( IClassName className ) {
			try {
			Type realClass = getClass( className );
			if ( realClass != null) {
				Type theClass = ClassGlue.forName( fClassName.getReflectionFriendlyQualifiedNameString(), false, ClassGlue.getClassLoader( realClass ) );
				if ( theClass != null ) {
					return theClass.IsAssignableFrom( realClass );
				}
				return false;
			}
			return base.IClassMatcher_matches( className );
			}
			catch ( TypeLoadException ) {
				return false;
			}
		}

		private Type getClass( IClassName className ) {
			return ThreadLocalClassHelper.getClass( className );
		}

		public virtual IClassName getClassName() {
			return this.fClassName;
		}

		public override bool IClassMatcher_supportsNameMatching() {
			return true;
		}
	}
}
