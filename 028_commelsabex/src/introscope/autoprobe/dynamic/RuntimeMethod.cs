/*
 * Adapts a reflection MethodInfo to IModeledMethod. It reports static-ness from the MethodInfo and
 * fixed answers for annotations, constructors, remoteness and complexity, and throws
 * NotSupportedException for signature, bytecode and entry-point queries.
 */
using System;
using com.melsabex.util.classfile;
using com.melsabex.util.classfile.dotnet;
using System.Reflection;

namespace com.melsabex.introscope.autoprobe.dynamic
{
	using IModuleFeedbackChannel = com.melsabex.util.feedback.IModuleFeedbackChannel;
	using MethodName = com.melsabex.util.classfile.dotnet.MethodName;


	public class RuntimeMethod : IModeledMethod
	{
		private MethodInfo fMethodDelegate;
		private IModuleFeedbackChannel fFeedback;
		private IMethodName fMethodName;
		private IModeledClass fModeledClass;

		/// <summary>
		/// The method name is built only when initMethodName is true; otherwise getMethodName
		/// returns null.
		/// </summary>
		public RuntimeMethod(MethodInfo method, IModeledClass modeledClass, bool initMethodName, IModuleFeedbackChannel feedback)
		{
			fMethodDelegate = method;
			fFeedback = feedback;
			fModeledClass = modeledClass;

			if (initMethodName)
			{
				fMethodName = MethodName.getMethodName(fMethodDelegate, true);
			}
		}

		public virtual bool containsAnnotation(IClassName annotationName)
		{
			return false;
		}

		public virtual IMethodName getMethodName()
		{
			return fMethodName;
		}

		public virtual IModeledClass getModeledClass()
		{
			return fModeledClass;
		}

		public virtual IMethodSignature getSignature()
		{
			throw new NotSupportedException();
		}

		public virtual bool hasBytecode()
		{
			throw new NotSupportedException();
		}

		public virtual bool isClassConstructor()
		{
			return false;
		}

		/// <summary>
		/// Both isComplex overloads return true whatever the method or flag.
		/// </summary>
		public virtual bool isComplex()
		{
			return true;
		}

		public virtual bool isComplex(bool includeRestricted)
		{
			return true;
		}

		public virtual bool isEntryPoint()
		{
			throw new NotSupportedException();
		}

		public virtual bool isInstanceConstructor()
		{
			return false;
		}

		public virtual bool isRemote()
		{
			return false;
		}

		public virtual bool isStatic()
		{
			return fMethodDelegate.IsStatic;
		}
	}
}
