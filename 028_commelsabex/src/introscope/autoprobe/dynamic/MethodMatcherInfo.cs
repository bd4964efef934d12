/*
 * Value object pairing a method matcher with a tracer parameter string, a parameter-access flag
 * and a tracer class. All four fields are set once in the constructor, and equality and hashing
 * cover all of them.
 */
using com.melsabex.diagnos.cmp.methodmatcher;
using com.melsabex.util;
using com.melsabex.util.classfile;
using com.melsabex.util.classfile.dotnet;
using System;

namespace com.melsabex.introscope.autoprobe.dynamic
{
	public class MethodMatcherInfo
	{
		private IMethodMatcher fMethodMatcher;
		private string fParams;
		private bool fParamAccess;
		private IClassName fTracerClass;

		/// <summary>
		/// methodMatcher and tracerClass must be non-null, because GetHashCode, Equals and ToString
		/// call them directly.
		/// </summary>
		public MethodMatcherInfo(IMethodMatcher methodMatcher, string params_Renamed, bool paramAccess, IClassName tracerClass)
		{
			fMethodMatcher = methodMatcher;
			fParams = params_Renamed;
			fParamAccess = paramAccess;
			fTracerClass = tracerClass;
		}


		public virtual IMethodMatcher getMethodMatcher()
		{
			return fMethodMatcher;
		}

		public virtual string getTracerParams()
		{
			return fParams;
		}

		public virtual bool getParamAccessFlag()
		{
			return fParamAccess;
		}

		public virtual IClassName getTracerClass()
		{
			return fTracerClass;
		}

		/// <summary>
		/// Starts at 17 and folds in the same four fields that Equals compares, so equal instances
		/// hash alike.
		/// </summary>
		public override int GetHashCode()
		{
			int code = 17;
			code = HashCodeUtils.accumulateHashCode(code, fMethodMatcher.GetHashCode());
			code = HashCodeUtils.accumulateHashCode(code, fParams);
			code = HashCodeUtils.accumulateHashCode(code, fParamAccess);
			code = HashCodeUtils.accumulateHashCode(code, fTracerClass);
			return code;
		}

		/// <summary>
		/// Returns false at the first difference, checking matcher, flag, parameters and then
		/// tracer class; string.Equals treats two null parameter strings as equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			MethodMatcherInfo mmi = (MethodMatcherInfo)obj;

			if (!getMethodMatcher().Equals(mmi.getMethodMatcher()))
			{ 
				return false;
			}
			// Check for difference in flags.
			if (getParamAccessFlag() != mmi.getParamAccessFlag())
			{
				return false;
			}

			// check for difference in params
			if (!string.Equals(getTracerParams(), mmi.getTracerParams()))
			{
				return false;
			}

			// Check for difference in tracer class. Both can't be null, because
			// tracer class would have been determined compilation time.
			if (!getTracerClass().Equals(mmi.getTracerClass()))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Builds four newline-separated labelled lines for logging; the tracer class appears in
		/// its reflection-friendly name form.
		/// </summary>
		public override string ToString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.Append("Method Matcher Info :" + fMethodMatcher.ToString());
			sb.Append("\nTracer Params :" + fParams);
			sb.Append("\nNeeds Parameter Access :" + fParamAccess);
			sb.Append("\nTracer Class :" + fTracerClass.getReflectionFriendlyQualifiedNameString());
			
			return sb.ToString();
		}
	}
}
