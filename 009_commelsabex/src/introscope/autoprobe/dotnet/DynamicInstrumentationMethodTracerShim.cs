/*
 * Wraps an existing tracer shim so that a method chosen as the enclosing point for dynamic
 * instrumentation also drives the native profiler, while ordinary tracer calls are forwarded to
 * the wrapped shim. When the wrapped tracer starts, markEnclosingTracerStarted tells the native
 * profiler the method was entered, with its start time, and pushes the method on the
 * enclosing-tracer stack kept by DynamicPreAgentShim. When it finishes, the top enclosing method
 * is popped and executeDynamicallyInstrumented pulls that method's native call records and replays
 * them as nested traces; then the wrapped tracer is finished and the native side is told the
 * method exited. Native calls are made only while DynamicPreAgentShim's instrumentation state is
 * zero and gValidDIData holds, with the shared counter raised around them. Once the flag is false,
 * finishing aborts dynamic instrumentation for the thread.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Threading;
using System.Runtime.InteropServices;
using com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation;

namespace com.melsabex.introscope.autoprobe.dotnet
{
	internal class DynamicInstrumentationMethodTracerShim:EmptyTracerShim
	{
		/// <summary>
		/// Values of DIData.bSentFlag: a record is started only when its flag is NO_TRACER_SENT and
		/// finished only when it is not FINISH_TRACER_SENT, so any other value gets a finish
		/// without a start.
		/// </summary>
		private const int NO_TRACER_SENT = 0;
		private const int FINISH_TRACER_SENT = 2;
		
		private com.melsabex.introscope.agent.IAgent fAgent;
		private int factoryId;
		private int methodToken;
		private System.Reflection.MethodInfo methodInfo;
		/// <summary>
		/// Shim that receives the tracer calls; this class only adds native-profiler work around
		/// it.
		/// </summary>
		private EmptyTracerShim originalShim;
		/// <summary>
		/// Chooses which hook marks the enclosing method: startTrace when the wrapped shim is a
		/// ParameterizedTracerShim, otherwise loadTrace.
		/// </summary>
		private bool isOriginalShimParameterized;
		
		[DllImport("melsabex.NativeProfiler.dll", EntryPoint="Native_MarkExitEnclosingMethod")]
		public static extern void  Native_MarkExitEnclosingMethod(ulong classId, uint enclosingMethod);
		
		[DllImport("melsabex.NativeProfiler.dll", EntryPoint="Native_MarkEnteredEnclosingMethod")]
		public static extern void  Native_MarkEnteredEnclosingMethod(ulong classId, uint enclosingMethod, [In] long startTime);
		
		/// <summary>
		/// Fills dataArray with records for the enclosing method and returns the record count;
		/// executeDynamicallyInstrumented treats a count above size as invalid data.
		/// </summary>
		[DllImport("melsabex.NativeProfiler.dll", EntryPoint="Native_GetTraceData")]
		public static extern int Native_GetTraceData(ulong classId, uint enclosingMethod, [In][Out]DIData[] dataArray, int size);
		
		[ThreadStaticAttribute]
		private static bool fStableDIData = false;

		public DynamicInstrumentationMethodTracerShim(com.melsabex.introscope.agent.IAgent agent, int factoryShimId, int metToken, System.Reflection.MethodInfo mi, EmptyTracerShim origShim):base()
		{
			this.fAgent = agent;
			this.factoryId = factoryShimId;
			this.methodToken = metToken;
			this.methodInfo = mi;
			this.originalShim = origShim;
			Type aType = typeof(ParameterizedTracerShim);
			isOriginalShimParameterized = aType.IsInstanceOfType(origShim);
		}

		/// <summary>
		/// Used by createTracerShim: shares the wrapper's identity fields, and copies its
		/// parameterized flag rather than re-testing it against origShim.
		/// </summary>
		public DynamicInstrumentationMethodTracerShim(DynamicInstrumentationMethodTracerShim wrapper, EmptyTracerShim origShim):base()
		{
			
			this.fAgent = wrapper.fAgent;
			this.factoryId = wrapper.factoryId;
			this.methodToken = wrapper.methodToken;
			this.methodInfo = wrapper.methodInfo;
			this.originalShim = origShim;
			this.isOriginalShimParameterized = wrapper.isOriginalShimParameterized;
		}
		
		public IIndividualTracerShimFactory getOriginalTracerShimFactory()
		{
			return originalShim;
		}
		
		public override void  finishTrace()
		{
			DynamicPreAgentShim.theInstance.fFeedback.debug(DynamicPreAgentShim.theInstance.kModule, "Finish Tracer: " + this.methodToken + " "+ methodInfo.Name);

			// Pops whatever method is on top of the enclosing-tracer stack, not necessarily this
			// one, and replays its native records while the wrapped tracer is still open, before
			// originalShim.finishTrace runs.
			if(DynamicPreAgentShim.getEnclosingTracerStack().Count > 0)
			{
				MethodInfo enclosingMethodInfo = (MethodInfo)DynamicPreAgentShim.getEnclosingTracerStack().Pop();
				executeDynamicallyInstrumented(enclosingMethodInfo);
			}
			
			bool tempDataFlag = DynamicPreAgentShim.gValidDIData;
			// A false flag, whether left by markEnclosingTracerStarted or set by the replay above,
			// aborts dynamic instrumentation for this thread before the wrapped tracer finishes.
			if(tempDataFlag == false)
			{
				DynamicPreAgentShim.theInstance.fFeedback.debug(DynamicPreAgentShim.theInstance.kModule, "Abort DI for thread. Method:"+methodInfo.Name);
				DynamicPreAgentShim.abortDIForThisThread();
			}
			
			originalShim.finishTrace();
			// The state is re-read after raising the counter so a state change made between the
			// first check and the increment is seen; the counter stays raised only around the
			// native exit call.
			if((DynamicPreAgentShim.fDynamicInstrumentationState == 0) && (DynamicPreAgentShim.gValidDIData))
			{
				Interlocked.Increment(ref DynamicPreAgentShim.fDynamicInstrumentationCounter);
				if((DynamicPreAgentShim.fDynamicInstrumentationState == 0) && (DynamicPreAgentShim.gValidDIData))
				{
					ulong classId = DynamicPreAgentShim.theInstance.GetUniqueClassId(methodInfo);
					Native_MarkExitEnclosingMethod(classId, (uint)methodToken);
				}					
				Interlocked.Decrement(ref DynamicPreAgentShim.fDynamicInstrumentationCounter);
			}
		}
		
		/// <summary>
		/// Same sequence as finishTrace(), passing the return value to the wrapped shim.
		/// </summary>
		public override void  finishTrace(System.Object returnValue)
		{
			DynamicPreAgentShim.theInstance.fFeedback.debug(DynamicPreAgentShim.theInstance.kModule, "Finish Tracer: " + this.methodToken + " "+ methodInfo.Name);
			if(DynamicPreAgentShim.getEnclosingTracerStack().Count > 0)
			{
				MethodInfo enclosingMethodInfo = (MethodInfo)DynamicPreAgentShim.getEnclosingTracerStack().Pop();
				executeDynamicallyInstrumented(enclosingMethodInfo);
			}
			if(DynamicPreAgentShim.gValidDIData == false)
			{
				DynamicPreAgentShim.theInstance.fFeedback.debug(DynamicPreAgentShim.theInstance.kModule, "Abort DI for thread. Method:"+methodInfo.Name);
				DynamicPreAgentShim.abortDIForThisThread();
			}
			
			originalShim.finishTrace(returnValue);
			if((DynamicPreAgentShim.fDynamicInstrumentationState == 0) && (DynamicPreAgentShim.gValidDIData))
			{
				Interlocked.Increment(ref DynamicPreAgentShim.fDynamicInstrumentationCounter);
				if(DynamicPreAgentShim.fDynamicInstrumentationState == 0 && DynamicPreAgentShim.gValidDIData)
				{
					ulong classId = DynamicPreAgentShim.theInstance.GetUniqueClassId(methodInfo);
					Native_MarkExitEnclosingMethod(classId, (uint)methodToken);
				}					
				Interlocked.Decrement(ref DynamicPreAgentShim.fDynamicInstrumentationCounter);
			}
		}
		
		/// <summary>
		/// Replays native call records for one enclosing method as DI traces: each record is opened
		/// with initTraceDI and loadTraceDI and later closed with finishTraceDI, nesting by the
		/// record's level field. Does nothing unless the state is zero and gValidDIData holds.
		/// </summary>
		public static void  executeDynamicallyInstrumented(MethodInfo methodInfo)
		{
			if((DynamicPreAgentShim.fDynamicInstrumentationState == 0)&& (DynamicPreAgentShim.gValidDIData))
			{
				Interlocked.Increment(ref DynamicPreAgentShim.fDynamicInstrumentationCounter);
				
				if((DynamicPreAgentShim.fDynamicInstrumentationState == 0)&& (DynamicPreAgentShim.gValidDIData))
				{
					try
					{
						DIData[] dataArray = DynamicPreAgentShim.theInstance.createDataArrayForNativeProfiler(methodInfo);
						ulong classId = DynamicPreAgentShim.theInstance.GetUniqueClassId(methodInfo);
						
						//Now make a native call to get trace data.
						int arrPopulatedSize = Native_GetTraceData(classId, (uint)methodInfo.MetadataToken, dataArray, dataArray.Length);
				
						DynamicPreAgentShim.theInstance.fFeedback.debug(DynamicPreAgentShim.theInstance.kModule, " DI Method count:" + dataArray.Length + "Native profiler returned:" + arrPopulatedSize);
				
						// A count above the array length marks the data invalid; the counter is
						// lowered here because this return skips the decrement at the end.
						if(dataArray.Length < arrPopulatedSize)
						{
							DynamicPreAgentShim.gValidDIData = false;
							Interlocked.Decrement(ref DynamicPreAgentShim.fDynamicInstrumentationCounter);
							return;
						}
				
						// callee holds records still open and levelTraceBack is the previous
						// record's level. Example with levels 0,1,1,0 as A,B,C,D: A is started; B
						// is deeper, so it is started on top; C at the same level closes B and
						// starts; D is one level up, so two entries close (C, then A) before D
						// starts; the final loop closes D.
						Stack callee = new Stack();
						int levelTraceBack = 0, tracebackCount = 0;
						for(int index=0; index < arrPopulatedSize ; index++)
						{
							DynamicallyInstrumentedMethodInfo infoMap = DynamicPreAgentShim.theInstance.getDynamicallyInstrumentedMethodInfoFromUniqueId(dataArray[index].classMethodId);
							MethodInfo methInfo = infoMap.methodInfo;
							// Same level as the previous record: the previous is a sibling and is
							// closed first. A first record at level 0 arrives here with an empty
							// stack and only logs.
							if(levelTraceBack == dataArray[index].level)
							{
								if(callee.Count>0)
								{
									DIData prev = (DIData)callee.Pop();
									// A finish is sent only if one was not already sent and a
									// finish time was recorded.
									if(prev.bSentFlag != DynamicInstrumentationMethodTracerShim.FINISH_TRACER_SENT 
										&& prev.finishTime > 0)
									{
										DynamicPreAgentShim.finishTraceDI(prev.finishTime);
									} 
								}
								else
								{
									DynamicPreAgentShim.theInstance.fFeedback.debug(DynamicPreAgentShim.theInstance.kModule, "DynamicPreAgentShim:executeDynamicallyInstrumented - Stack underflow!");
								}

								// A start is sent only if no tracer was sent yet and a start time
								// was recorded; the record is pushed either way so the level walk
								// stays aligned.
								if(dataArray[index].bSentFlag == DynamicInstrumentationMethodTracerShim.NO_TRACER_SENT 
									&& dataArray[index].startTime > 0)
								{
									DynamicPreAgentShim.initTraceDI(methInfo, 
									                                dataArray[index].startTime, 
									                                dataArray[index].finishTime);
									DynamicPreAgentShim.loadTraceDI();
								}
								callee.Push(dataArray[index]);
							}
							else if(levelTraceBack > dataArray[index].level)
							{
								// Moving up by delta levels closes delta+1 entries, the deeper
								// ones plus the sibling at the new level, stopping early if the
								// stack empties.
								int delta = levelTraceBack - dataArray[index].level;
								for(int i=0,popCount=0; i <= delta && callee.Count > 0; i++)
								{
									DIData prev = (DIData)callee.Pop();
									if(prev.bSentFlag != DynamicInstrumentationMethodTracerShim.FINISH_TRACER_SENT 
										&& prev.finishTime > 0)
									{
										DynamicPreAgentShim.finishTraceDI(prev.finishTime);
									}		
									popCount++;
								}
								
								if(dataArray[index].bSentFlag == DynamicInstrumentationMethodTracerShim.NO_TRACER_SENT 
									&& dataArray[index].startTime > 0)
								{
									DynamicPreAgentShim.initTraceDI(methInfo, 
									                                dataArray[index].startTime, 
									                                dataArray[index].finishTime);
									DynamicPreAgentShim.loadTraceDI();
								}
								
								callee.Push(dataArray[index]);
							}
							else
							{
								// Deeper than the previous record means a child, so nothing is
								// closed before starting it.
								if(dataArray[index].bSentFlag == DynamicInstrumentationMethodTracerShim.NO_TRACER_SENT 
									&& dataArray[index].startTime > 0)
								{
									DynamicPreAgentShim.initTraceDI(methInfo, 
									                                dataArray[index].startTime, 
									                                dataArray[index].finishTime);
									DynamicPreAgentShim.loadTraceDI();
								}
								callee.Push(dataArray[index]);
							}
							levelTraceBack = dataArray[index].level ;
						}
						// Closes every record still open after the walk, innermost first.
						int stackCount = callee.Count;
						for(int i=0; i < stackCount ; i++)
						{
							DIData prev = (DIData)callee.Pop();
							if(prev.bSentFlag != DynamicInstrumentationMethodTracerShim.FINISH_TRACER_SENT 
								&& prev.finishTime > 0)
							{
								DynamicPreAgentShim.finishTraceDI(prev.finishTime);
							}
						}
					}
					catch (System.Exception e)
					{
						// Errors are logged without clearing gValidDIData, and the counter is
						// still lowered below.
						DynamicPreAgentShim.theInstance.fFeedback.error("Exception!" + e.Message);
					}
				}
				else
				{
					// The state changed after the counter was raised, so the data is marked
					// invalid and nothing is read.
					DynamicPreAgentShim.gValidDIData = false;
				}
				Interlocked.Decrement(ref DynamicPreAgentShim.fDynamicInstrumentationCounter);
			}
		}
		
		public override ITracerShim createTracerShim()
		{
			// Each new tracer gets a fresh shim from the wrapped shim's own factory, wrapped again
			// so the native hooks follow it.
			return new DynamicInstrumentationMethodTracerShim(this, (EmptyTracerShim) originalShim.createTracerShim());
		}
	
	private void markEnclosingTracerStarted() 
	{
		// Cleared first, so the flag ends true only when the state reads zero both before and
		// after the counter is raised.
		DynamicPreAgentShim.gValidDIData = false;
		if(DynamicPreAgentShim.fDynamicInstrumentationState == 0)
		{
			Interlocked.Increment(ref DynamicPreAgentShim.fDynamicInstrumentationCounter);
			if(DynamicPreAgentShim.fDynamicInstrumentationState == 0)
			{
				DynamicPreAgentShim.gValidDIData = true;
				// The entry time sent to the native side is the wrapped shim's wall-clock start
				// time; the method is then pushed for a later finishTrace to pop.
				long startTime = originalShim.getWallclockStartTime();
				//Check if toplevel method is executed only if enclosing method(an internal method) is executed.
				ulong classId = DynamicPreAgentShim.theInstance.GetUniqueClassId(methodInfo);
				Native_MarkEnteredEnclosingMethod(classId, (uint) (methodToken), startTime);
						
				Stack enclosingMethodInfoStack = DynamicPreAgentShim.getEnclosingTracerStack();
				enclosingMethodInfoStack.Push(methodInfo);
			}
			else
			{
				DynamicPreAgentShim.gValidDIData = false;
			}
			Interlocked.Decrement(ref DynamicPreAgentShim.fDynamicInstrumentationCounter);
		}

	}

	
	
		public override void  loadTrace()
		{
			originalShim.loadTrace();
			// Marking runs after the wrapped shim's loadTrace and only for non-parameterized
			// shims; parameterized ones mark in startTrace, so each wrapper marks through one of
			// the two hooks.
			if(!isOriginalShimParameterized)
			{
				try
				{
					markEnclosingTracerStarted();
				}
				catch(System.Exception e)
				{
					// Marking failures are logged at debug level only, so the wrapped tracer keeps
					// running.
					DynamicPreAgentShim.theInstance.fFeedback.debug("Enclosing Tracer loadTrace -Exception: " + e.Message);
				}
				DynamicPreAgentShim.theInstance.fFeedback.debug("Enclosing Tracer loadTrace : " + originalShim.GetType().FullName);
			 }
		}
		
		public override void  loadTrace(System.Object calledObject)
		{
			originalShim.loadTrace(calledObject);
			if(!isOriginalShimParameterized)
			{
				try
				{
					markEnclosingTracerStarted();
				}
				catch(System.Exception e)
				{
					DynamicPreAgentShim.theInstance.fFeedback.debug("Enclosing Tracer loadTrace -Exception: " + e.Message);
				}
				DynamicPreAgentShim.theInstance.fFeedback.debug("Enclosing Tracer loadTrace : " + originalShim.GetType().FullName);
			 }
		}
		
		public override void  startTrace()
		{
			originalShim.startTrace();
			if(isOriginalShimParameterized)
			{
				try
				{
					markEnclosingTracerStarted();
				}
				catch(System.Exception e)
				{
					DynamicPreAgentShim.theInstance.fFeedback.debug("Enclosing Tracer startTrace-Exception: " + e.Message);
				}
				DynamicPreAgentShim.theInstance.fFeedback.debug("Enclosing Tracer startTrace : " + originalShim.GetType().FullName);
			 }
		}
		
		/// <summary>
		/// Exceptions, parameters and trace level go straight to the wrapped shim with no native
		/// work.
		/// </summary>
		public override void catchTrace(System.Exception exception)
		{
			originalShim.catchTrace(exception);
		}
		
		override public void  pushTrace(int index, System.Object param)
		{
			originalShim.pushTrace(index, param);
		}
		
		public override int getTraceLevel()
		{
			return originalShim.getTraceLevel();
		}		
	}
}
