/*
 * Satisfies IDeepInheritanceHelper with fixed answers: every annotation, shallow annotation and
 * inheritance match request returns true, and the found-root notifications do nothing.
 */
using com.melsabex.introscope.agent.transformer.dynamic;
using com.melsabex.util.classfile;
using com.melsabex.util.adt;

namespace com.melsabex.introscope.agent.db
{
	/// <summary>
	/// An IDeepInheritanceHelper that accepts every match request and keeps no class cache.
	/// </summary>
	public sealed class DeepInheritanceHelper : IDeepInheritanceHelper
	{
		public bool addAnnotationMatchRequest(IModeledClass requesterClass, IClassName annotationClassName) {
			return true;
		}

		public bool addInheritanceMatchRequest(IModeledClass requesterClassName, IClassName superClassOrInterfaceName){
			return true;
		}

		public void noticeFoundRoot(IClassName className){}

		public void noticeFoundAnnotationRoot(IClassName rootName, IClassName annotationName){}

		public void noticeFoundAnnotationShallowRoot(IClassName rootName, IClassName annotationName){}

		public bool addAnnotationShallowMatchRequest(IModeledClass cls, IClassName annotationClassName){
			return true;
		}

		/// <summary>
		/// Returns null, so callers get no class cache to query from this helper.
		/// </summary>
		public IAgedMap getClassCache(){
			return null;
		}
	}
}
