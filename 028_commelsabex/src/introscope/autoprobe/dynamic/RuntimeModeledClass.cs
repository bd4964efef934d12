using com.melsabex.dotnetglue;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.classfile;
using com.melsabex.util.classfile.dotnet;
using com.melsabex.util.feedback;
using System;
using System.Reflection;

namespace com.melsabex.introscope.autoprobe.@dynamic
{
	///
	/// <summary> * A wrapper class for runtime classes so that we can introspect on
	///	 * them.
	///	 * </summary>
	///	 
	public class RuntimeModeledClass : IModeledClass
	{
		/// <summary>
		/// Class-wide method walks are not offered for runtime types; callers must not rely on
		/// this.
		/// </summary>
		virtual public IteratorGlue getAllDeclaredMethods()
		{
			throw new NotSupportedException();
		}

		virtual public IteratorGlue getAllMethods()
		{
			throw new NotSupportedException();
		}

		virtual public IClassName getClassName()
		{
			return fClassName;
		}

		/// <summary>
		/// Returns null when there is no base class, when the base is System.Object, or when its
		/// name is rejected (logged at debug).
		/// </summary>
		virtual public IClassName getSuperClassName()
		{
			if (hasSuperClass() == false)
			{
				return null;
			}
			try
			{
				return com.melsabex.util.classfile.dotnet.ClassName.getClassName(CoreCompat.GetBaseType(fRuntimeClass).FullName);
			}
			catch (InvalidClassNameException x)
			{
				fFeedback.debug(x);
			}
			return null;
		}

		private System.Type fRuntimeClass;

		private IModuleFeedbackChannel fFeedback;

		private IClassName fClassName;


		/// <summary>
		/// Main constructor. The initClassName parameter can be especially expensive. This is done because
		/// we don't even want to take the penetalty if we avoid looking at the class all together.
		///  And we can avoid that if, only if refers to a class we don't care about, only if that class does
		///  NOT implement one of the interfaces of interest.
		/// 
		/// </summary>
		/// <param name="cls"> </param>
		/// <param name="initClassName"> </param>
		public RuntimeModeledClass(System.Type cls, bool initClassName, IModuleFeedbackChannel feedback)
		{
			// The name is parsed only on request, so a type that gets ruled out early never pays
			// for the parse.
			fRuntimeClass = cls;
			fFeedback = feedback;
			if (initClassName)
			{
				fClassName = com.melsabex.util.classfile.dotnet.ClassName.getClassName(fRuntimeClass.FullName);
			}
		}

		/// <summary>
		/// Checks only interfaces reported by GetInterfaces, comparing full names against the
		/// reflection-friendly form.
		/// </summary>
		virtual public bool inheritsDirectlyFromInterface(IClassName interfaceName)
		{
			System.Type[] interfaces = fRuntimeClass.GetInterfaces();
			for (int i = 0; i < interfaces.Length; i++)
			{
				if (interfaces[i].FullName.Equals(interfaceName.getReflectionFriendlyQualifiedNameString()))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// System.Object is treated as no base class, so the walk up the hierarchy stops below it.
		/// </summary>
		virtual public bool hasSuperClass()
		{
			//that we do not interfere with the discovery of the  java.lang.Object class !
			System.Type baseType = CoreCompat.GetBaseType(fRuntimeClass);
			if (baseType == null || baseType.FullName.Equals(typeof(object).FullName))
			{
				return false;
			}
			return true;
		}

		virtual public bool isInterface()
		{
			return CoreCompat.IsInterface(fRuntimeClass);
		}

		/// <summary>
		/// Runtime types are always reported as non-value types here.
		/// </summary>
		virtual public bool isValueType()
		{
			return false;
		}

		virtual public bool containsAnnotation(IClassName annotationName)
		{
			return false;
		}

		//no such thing as annotations in .Net! We'll just go again the old way then...

		public virtual bool referencesClass(IClassName referencedName)
		{
			throw new System.NotSupportedException();
		}

		/// <summary>
		/// Resolves the interface through the class's own loader, so a name that loader cannot see
		/// counts as no match.
		/// </summary>
		virtual public bool isInstanceOf(IClassName interfaceName)
		{
			try
			{
				System.Type cls = ClassGlue.forName(interfaceName.getReflectionFriendlyQualifiedNameString(), false, ClassGlue.getClassLoader(fRuntimeClass));
				return cls.IsAssignableFrom(fRuntimeClass);
			}
			catch (System.NullReferenceException e)
			{
				//When unit testing sometimes the com.melsabex.util.classfile.dotnet.ClassName will throw an exception and a unit test will bomb
				return false;
			}
			catch (System.TypeLoadException clnfe)
			{
				return false;
			}
		}

		//Really shouldn't be in the interface

		public void debugDump(PrintWriterGlue log)
		{
		}

	}
}
