/*
 * Provides two helpers for async tracing. The first is a name formatter that fills {placeholder}
 * tokens in metric or fragment names from the context that AsyncStateMachineHelperTracer stored in
 * the invocation data. The second is StateMachineTransactionContext, which holds the correlation
 * id, stall flag, start time, formatter cache, element stack, main trace data and per-thread CPU
 * readings shared by every step of one async flow.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.util.feedback;

namespace com.melsabex.introscope.agent.trace.async.hc2 
{
	// This remapper uses context of each traced async state machine method and replaces 
	// {<placeholder>} with appropriate value in fragment (or any metric name)
	class AsyncStateMachineNameFormatter : INameFormatter 
	{
		readonly IAgent fAgent;
		readonly Module kModule = new Module("Async");
		readonly IModuleFeedbackChannel logger;
		public AsyncStateMachineNameFormatter(IAgent agent) 
		{
			fAgent = agent;
			logger = agent.IAgent_getModuleFeedback();
		}
		/// <summary>
		/// Each cache entry is replaced as literal text, in the map's iteration order; for example,
		/// a key "{method}" with the value "Get" turns "Ctrl.{method}" into "Ctrl.Get". Without a
		/// context, or when an exception occurs before the result is assigned, the name is returned
		/// unchanged.
		/// </summary>
		public string INameFormatter_format(string name, InvocationData data) {
			//Incoming name must be of format className.Method or className.Method.(Fragment)						
			try
			{
				StringBuilder sb = new StringBuilder(name);
				bool dEBUG = logger.isDebugEnabled();
				StateMachineTransactionContext context = data.get_Renamed(AsyncStateMachineHelperTracer.TransactionContextKey) as StateMachineTransactionContext;
				if (context == null) 
				{
					if (dEBUG) 
					{
						Object stateMachineObject = data.getInvocationObject();
						Type stateMachineType = stateMachineObject.GetType();
						String stateMachineName = stateMachineType.AssemblyQualifiedName;
						logger.debug(kModule, String.Format("AsyncStateMachineNameFormatter: context is null for the statemachine = {0}", stateMachineName));
					}
					return name;
				}
				HashMapGlue cache = context.FormatterCache;
				var iter = cache.entrySet().iterator();
				while (iter.hasNext()) 
				{
					object item = iter.next();
					MapEntryGlue entry = item as MapEntryGlue;
					sb.Replace(entry.getKey() as string , entry.getValue() as string);
				}
				name = sb.ToString() ;
                if (dEBUG) 
                {
					logger.debug(kModule, String.Format("AsyncStateMachineNameFormatter: formatted Name = {0}", name));
                }
			}
			catch (Exception e)
			{
				logger.error(kModule, "Exception during formatting the state machine fragment. StackTrace =  " + e.StackTrace);
			}
			return name;
		
		}
	}

	[Serializable]
	class StateMachineTransactionContext 
	{
		string fCorID;		
		bool fStalled;
		/// <summary>
		/// Binary serialization skips the NonSerialized fields, so only the correlation id and the
		/// stall flag are carried.
		/// </summary>
		[NonSerialized]
		public Dictionary<int, StateMachineTransactionContext.PerThreadStateMachineContext> perThreadContext = new Dictionary<int, StateMachineTransactionContext.PerThreadStateMachineContext>();
		[NonSerialized]
		HashMapGlue formatterCache;
		[NonSerialized]
		long fStartTime;	
		[NonSerialized]
		Stack fTxnElementHolder;
		[NonSerialized]
		public String mainTxnTraceId;
		[NonSerialized]
		public SharedCrossProcessData mainCache;
		[NonSerialized]
		public bool releaseContext;

		public class PerThreadStateMachineContext
		{
			/// <summary>
			/// -1 means "not yet captured". doOnStartTrace tests the start values for this and sets
			/// the end values to 0, and doOnEndTrace records ends only while they are 0.
			/// </summary>
			public long fTotalStartTimeNanos = -1;
			public long fTotalEndTimeNanos = -1;
			public long fUserStartTimeNanos = -1;
			public long fUserEndTimeNanos = -1;
		}

		public string CorId 
		{
			get {return fCorID;}
			set {fCorID = value;}
		}

		public bool Stalled
		{
			get { return fStalled; }
			set { fStalled = value; }
		}

		public HashMapGlue FormatterCache
		{
			get { return formatterCache; }
			private set { }
		}

		public long StartTime
		{
			get { return fStartTime; }
			private set { }
		}

		public Stack txnElementHolder
		{
			get { return fTxnElementHolder; }
			private set { }
		}
		public StateMachineTransactionContext(string corId, HashMapGlue cache, long startTime, Stack stack) 
		{
			fCorID = corId;
			fStalled = false;
			formatterCache = cache;
			fStartTime = startTime;
			fTxnElementHolder = stack;
			mainTxnTraceId = null;
			mainCache = null;
			releaseContext = false;
		}
		/// <summary>
		/// Looks up the entry for the current managed thread id and creates one on first use, so
		/// each thread that runs a step gets its own CPU readings.
		/// </summary>
		public PerThreadStateMachineContext GetThreadContext()
		{
			int threadId = Thread.CurrentThread.ManagedThreadId;
			if (perThreadContext.ContainsKey(threadId))
			{
				return perThreadContext[threadId];
			}
			else
			{
				var newContext = new PerThreadStateMachineContext();
				perThreadContext[threadId] = newContext;
				return newContext;
			}
		}
	}
}
