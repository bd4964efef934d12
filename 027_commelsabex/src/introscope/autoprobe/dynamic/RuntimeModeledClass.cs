/*
 * Wraps a runtime Type as an IModeledClass so that class matchers can test a live type through
 * reflection. Questions about interfaces, the superclass, interface kind and assignability are
 * answered from the Type. The class name is built only when the constructor is asked to build it;
 * otherwise getClassName returns null.
 */
using System;
using IModeledClass = com.melsabex.util.classfile.IModeledClass;
using IClassName = com.melsabex.util.classfile.IClassName;
using ClassName = com.melsabex.util.classfile.dotnet.ClassName;
using IModuleFeedbackChannel = com.melsabex.util.feedback.IModuleFeedbackChannel;
using IteratorGlue = com.melsabex.dotnetglue.java.util.IteratorGlue;
using CoreCompat = com.melsabex.dotnetglue.CoreCompat;
using InvalidClassNameException = com.melsabex.util.classfile.InvalidClassNameException;
using ClassGlue = com.melsabex.dotnetglue.java.lang.ClassGlue;
using PrintWriterGlue = com.melsabex.dotnetglue.java.io.PrintWriterGlue;
namespace com.melsabex.introscope.autoprobe.dynamic
{

	public class RuntimeModeledClass : IModeledClass
	{
		private Type fRuntimeClass;
		private IModuleFeedbackChannel fFeedback;

		private IClassName fClassName;

		public RuntimeModeledClass(Type cls, bool initClassName, IModuleFeedbackChannel feedback)
		{
			fRuntimeClass = cls;
			fFeedback = feedback;
			if (initClassName)
			{
				// ClassName.getClassName can throw InvalidClassNameException, which escapes the
				// constructor; SettingsDiff catches it when it builds this model.
				fClassName = ClassName.getClassName(fRuntimeClass.FullName);
			}
		}

		public virtual IteratorGlue getAllDeclaredMethods()
		{
			throw new System.NotSupportedException();
		}

		public virtual bool inheritsDirectlyFromInterface(IClassName interfaceName)
		{
			Type[] interfaces = fRuntimeClass.GetInterfaces();
			for (int i = 0; i < interfaces.Length; i++)
			{
				// Interfaces are compared by full-name string against the reflection-friendly form
				// of the requested name, so a match needs identical spelling.
				if (interfaces[i].FullName.Equals(interfaceName.getReflectionFriendlyQualifiedNameString()))
				{
					return true;
				}
			}
			return false;
		}

		public virtual IteratorGlue getAllMethods()
		{
			throw new System.NotSupportedException();
		}

		public virtual IClassName getClassName()
		{
			return fClassName;
		}

		public virtual IClassName getSuperClassName()
		{
			if (!hasSuperClass())
			{
				return null;
			}

			try
			{
				// An invalid base-type name is logged at debug level and becomes null, the same
				// result as having no superclass.
				return ClassName.getClassName(CoreCompat.GetBaseType(fRuntimeClass).FullName);
			}
			catch (InvalidClassNameException ex)
			{
				fFeedback.debug(ex);
			}
			return null;
		}

		public virtual bool hasSuperClass()
		{
			Type baseType = CoreCompat.GetBaseType(fRuntimeClass);
			// A base type of System.Object counts as no superclass, so only types that derive from
			// some other type report one.
			if (baseType == null || typeof(object).Equals(baseType))
			{
				return false;
			}
			return true;
		}

		public virtual bool isInterface()
		{
			return CoreCompat.IsInterface(fRuntimeClass);
		}

		public virtual bool isValueType()
		{
			return false;
		}

		public virtual bool containsAnnotation(IClassName annotationName)
		{
			return false;
		}

		public virtual bool referencesClass(IClassName referencedName)
		{
			throw new System.NotSupportedException();
		}

		public virtual bool isInstanceOf(IClassName interfaceName)
		{
			try
			{
				// The named type is resolved through the class loader of the wrapped type. A load
				// failure or a null reference ends in false rather than an exception.
				Type c = ClassGlue.forName(interfaceName.getReflectionFriendlyQualifiedNameString(), false, ClassGlue.getClassLoader(fRuntimeClass));

				return c.IsAssignableFrom(fRuntimeClass);
			}
			catch (System.NullReferenceException)
			{
				return false;
			}
			catch (TypeLoadException)
			{
				return false;
			}
		}

		public void debugDump(PrintWriterGlue log)
		{
		}
	}
}
