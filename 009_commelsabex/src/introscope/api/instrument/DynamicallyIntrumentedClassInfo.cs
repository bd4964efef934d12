/*
 * Records, for one instrumented type, which methods have been instrumented and which wrapper and
 * method-description holder types go with it. The methods sit in an unsorted ArrayList, so lookups
 * compare with Equals and scan the list. Adding the same method twice stores it twice.
 */
using System;
using System.Collections;
using com.melsabex.util.classfile;

namespace com.melsabex.introscope.api.instrument
{

	public partial class DynamicallyIntrumentedClassInfo
	{		
		public System.Type instrumentedClass;
		public System.Type instrumentationWrapper;
		public System.Type methodDescHolder;
		public ArrayList instrumentedMethods;

		// constructor
		public DynamicallyIntrumentedClassInfo()
		{
			instrumentedMethods = new ArrayList();
		}

		public DynamicallyIntrumentedClassInfo(System.Type instrumentedCls)
		{
			instrumentedClass = instrumentedCls; 
			instrumentedMethods = new ArrayList();
		}

		public bool isInstrumented(IMethodName method)
		{
			return instrumentedMethods.Contains(method);
		}

		public void addInstrumentedMethod(IMethodName method)
		{
			instrumentedMethods.Add(method);
		}

		/// <summary>
		/// ArrayList.Remove drops only the first equal entry. Removing a method that is not listed
		/// does nothing. After a duplicate add, isInstrumented stays true until every copy is
		/// removed.
		/// </summary>
		public void removeInstrumentedMethod(IMethodName method)
		{
			instrumentedMethods.Remove(method);
		}

		public void setInstrumentationWrapper(System.Type wrapper)
		{
			instrumentationWrapper = wrapper;
		}

		public void setMethodDescHolder(System.Type methodDescCls)
		{
			methodDescHolder = methodDescCls;
		}
	}
}
