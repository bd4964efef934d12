/*
 * Holds the result of a method-calls query, made up of a collection of calls, the class name that
 * was requested and the class that actually implements the method. It extends a dynamic
 * instrumentation result and serializes its three fields after the base fields. importAll and the
 * copy constructor copy references rather than contents.
 */
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;


namespace com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation
{
	public class MethodCallsResult : DynamicInstrumentationResult
	{
		private CollectionGlue methodCalls;
		private string requestedClassName;
		private string actualClassImplementingMethod;

		public MethodCallsResult()
		{
		}

		public MethodCallsResult(MethodCallsResult input)
		{
			importAll(input);
		}

		public MethodCallsResult(int status) : base(status)
		{
		}

		public MethodCallsResult(IntegerGlue status) : base(status)
		{
		}

		/// <summary>
		/// Shares the input's call collection instead of copying it, so changes through one result
		/// are visible through the other.
		/// </summary>
		public virtual void importAll(MethodCallsResult input)
		{
			base.importAll(input);
			this.setMethodCalls(input.getMethodCalls());
			this.setRequestedClassName(input.getRequestedClassName());
			this.setActualClassImplementingMethod(input.getActualClassImplementingMethod());
		}

		/// <summary>
		/// The calls object in the stream must be a ListGlue, even though the field accepts any
		/// CollectionGlue. Any other collection type fails this cast.
		/// </summary>
		public override void readExternal(ObjectInputGlue in_Renamed)
		{
		    base.readExternal(in_Renamed);
		    methodCalls = (ListGlue)in_Renamed.readObject();
		    requestedClassName = (string)in_Renamed.readObject();
		    actualClassImplementingMethod = (string)in_Renamed.readObject();
			return;
		}

		/// <summary>
		/// The write order of calls, requested class and implementing class must stay in step with
		/// readExternal.
		/// </summary>
		public override void writeExternal(ObjectOutputGlue out_Renamed)
		{
			base.writeExternal(out_Renamed);
			out_Renamed.writeObject(methodCalls);
			out_Renamed.writeObject(requestedClassName);
			out_Renamed.writeObject(actualClassImplementingMethod);
			return;
		}

		public virtual CollectionGlue getMethodCalls()
		{
			return methodCalls;
		}

		/// <summary>
		/// Returns this so the call can be chained with other result setters.
		/// </summary>
		public virtual DynamicInstrumentationResult setMethodCalls(CollectionGlue calls)
		{
			methodCalls = calls;
			return this;
		}

		public virtual void setRequestedClassName(string className)
		{
			requestedClassName = className;
		}

		public virtual string getRequestedClassName()
		{
			return requestedClassName;
		}

		public virtual void setActualClassImplementingMethod(string actualClassImplementingMethod)
		{
			this.actualClassImplementingMethod = actualClassImplementingMethod;
		}

		public virtual string getActualClassImplementingMethod()
		{
			return actualClassImplementingMethod;
		}
	}
}
