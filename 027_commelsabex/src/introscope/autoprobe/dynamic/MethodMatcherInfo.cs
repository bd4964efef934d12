/*
 * Holds one method matcher together with tracer parameters, a parameter-access flag and a tracer
 * class, as an immutable value. Equality and hashing use all four fields, so instances can act as
 * keys or be compared across settings.
 */
using System;
using System.Text;

using com.melsabex.diagnos.cmp.methodmatcher;
using com.melsabex.util;
using com.melsabex.util.classfile;

namespace com.melsabex.introscope.autoprobe.@dynamic
{
	
	public class MethodMatcherInfo
	{
		private IMethodMatcher fMethodMatcher;
		private System.String fParams;
		private bool fParamAccess;
		private IClassName fTracerClass;
		
		/*
		* constructor for the class
		*/
		public MethodMatcherInfo(IMethodMatcher methodMatcher, System.String params_Renamed, bool paramAccess, IClassName tracerClass)
		{
			fMethodMatcher = methodMatcher;
			fParams = params_Renamed;
			fParamAccess = paramAccess;
			fTracerClass = tracerClass;
		}
		
		/**
		 * Returns the Method Matcher
		 **/
		public virtual IMethodMatcher getMethodMatcher()
		{
			return fMethodMatcher;
		}
		
		/**
		* returns the Tracer Params
		*/
		public virtual System.String getTracerParams()
		{
			return fParams;
		}
		
		/*
		* returns the Param Access flag
		*/
		public virtual bool getParamAccessFlag()
		{
			return fParamAccess;
		}
		
		/*
		* returns the Tracer Class
		*/
		public virtual IClassName getTracerClass()
		{
			return fTracerClass;
		}
		
		/// <summary>
		/// Starts at 17 and folds in the same four fields Equals compares; the matcher's
		/// GetHashCode is called directly, so a null matcher throws here.
		/// </summary>
		public override int GetHashCode()
		{
			int hash = 17;
			hash = HashCodeUtils.accumulateHashCode(hash, fMethodMatcher.GetHashCode());
			hash = HashCodeUtils.accumulateHashCode(hash, fParams);
			hash = HashCodeUtils.accumulateHashCode(hash, fParamAccess);
			hash = HashCodeUtils.accumulateHashCode(hash, fTracerClass);
			
			return hash;
		}
		
		public  override bool Equals(System.Object obj)
		{
			// Expects another MethodMatcherInfo: the direct cast throws for other types, and a
			// null argument throws when its matcher is read.
			MethodMatcherInfo methodInfo = (MethodMatcherInfo) obj;
			if (!getMethodMatcher().Equals(methodInfo.getMethodMatcher()))
			{
				return false;
			}
			if (getParamAccessFlag() != methodInfo.getParamAccessFlag())
			{
				return false;
			}
			
			// The static String.Equals treats two null parameter strings as equal.
			if (!System.String.Equals(getTracerParams(), methodInfo.getTracerParams()))
			{
				return false;
			}
			if (!((System.Object) getTracerClass()).Equals((System.Object) methodInfo.getTracerClass()))
			{
				return false;
			}
			return true;
		}

		public override System.String ToString()
		{
			StringBuilder retString = new StringBuilder();
			retString.Append("Method Matcher Info :" + fMethodMatcher.ToString());
			retString.Append("\nTracer Params :" + fParams);
			retString.Append("\nNeeds Parameter Access :" + fParamAccess);
			// Uses the reflection-friendly qualified name of the tracer class; a null tracer class
			// throws here.
			retString.Append("\nTracer Class :" + fTracerClass.getReflectionFriendlyQualifiedNameString());
			return retString.ToString();
		}
	}
}
