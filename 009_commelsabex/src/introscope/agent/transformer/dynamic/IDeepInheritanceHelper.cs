/*
 * Records requests to match a modeled class against an annotation, a shallow annotation, or a
 * superclass or interface; each request method returns a bool. Separate notice methods record a
 * root found by name, or a root for an annotation in deep or shallow form. A class cache is
 * exposed as an aged map.
 */
using IAgedMap = com.melsabex.util.adt.IAgedMap;
using IClassName = com.melsabex.util.classfile.IClassName;
using IModeledClass = com.melsabex.util.classfile.IModeledClass;

namespace com.melsabex.introscope.agent.transformer.dynamic
{
	public interface IDeepInheritanceHelper
	{
		bool addAnnotationMatchRequest(IModeledClass requesterClass, IClassName annotationClassName);
		bool addInheritanceMatchRequest(IModeledClass requesterClassName, IClassName superClassOrInterfaceName);
		
		void noticeFoundRoot(IClassName className);
		void noticeFoundAnnotationRoot(IClassName rootName, IClassName annotationName);
		void noticeFoundAnnotationShallowRoot(IClassName rootName, IClassName annotationName);
		bool addAnnotationShallowMatchRequest(IModeledClass cls, IClassName annotationClassName);
		
		IAgedMap getClassCache();
	}
}
