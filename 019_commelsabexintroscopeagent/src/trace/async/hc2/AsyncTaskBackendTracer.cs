/*
 * A backend tracer for calls that return a Task. When the call ends, it attaches a continuation to
 * the returned task, so metrics (and a transaction trace when shouldDoTT is set) are recorded when
 * the task finishes rather than when the method returns. The start path sets a component id in the
 * shared cross-process correlation cache, and the end path removes the outgoing "Caller Component
 * ID" again. Task.ContinueWith is found by reflection once per tracer instance and then reused.
 */
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.util.properties;
using com.melsabex.util.feedback;
using com.melsabex.util;
using System;
using Action = System.Action;
using System.Reflection;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.introscope.spec.server.transaction;

namespace com.melsabex.introscope.agent.trace.@async.hc2
{
      public class AsyncTaskBackendTracer : BackendTracer
      {
            private static readonly com.melsabex.util.feedback.Module module = new com.melsabex.util.feedback.Module("AsyncTaskBackendTracer");
            private com.melsabex.introscope.agent.IAgent fAgent;
            /// <summary>
            /// taskType, the ContinueWith parameter types and the method handle are all filled on
            /// first use in doOnEndTrace and reused afterwards.
            /// </summary>
            private volatile System.Type taskType;
            private volatile System.Type[] typeParamsForContinueWithAPI;
            private System.Reflection.MethodInfo continueMethodHandle;
            private readonly IModuleFeedbackChannel logger;
            /// <summary>
            /// Read from the "shouldDoTT" parameter. It is off by default here, unlike in the blame
            /// point tracer, where it defaults to on.
            /// </summary>
            private bool shouldDoTT;
            private bool shouldShutOff;
            private com.melsabex.util.feedback.Module kAsyncModule = new com.melsabex.util.feedback.Module("AsyncTaskBackendTracer");

            public AsyncTaskBackendTracer(com.melsabex.introscope.agent.IAgent agent, AttributeListing parameters, ProbeIdentification probe, Object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject)
            {
                  fAgent = agent;
                  logger = agent.IAgent_getModuleFeedback();
                  this.shouldDoTT = calculateBooleanParameter("shouldDoTT", false);
                  // Decided once, at construction, from the parameter named by
                  // TR_classNamesOnlyForNet5_key and from the probe. It is what
                  // ITracerFactory_isShutoff reports.
                  this.shouldShutOff = com.melsabex.introscope.agent.util.AsyncLocalHelper.shouldSkipTracerForNet5(this.getParameter(com.melsabex.introscope.agent.KAgentConstants.TR_classNamesOnlyForNet5_key), probe, agent, module);
            }

            public override void ITracer_startTrace(int tracerIndex, InvocationData data)
            {
                  base.ITracer_startTrace(tracerIndex, data);
                  // The component id set here pairs with the allowedIncreaseComponentId call and
                  // the removal of "Caller Component ID" in doOnEndTrace.
                  SharedCrossProcessData cpData = com.melsabex.introscope.agent.correlation.CrossProcessCorrelationAdmin.getCrossProcessCorrelationCache();
                  cpData.setComponentId();
            }

            public override void doOnEndTrace(int tracerIndex, IStackElement elementData, com.melsabex.introscope.agent.trace.cas.ITransactionElement element)
            {
                  InvocationData data = (elementData as InvocationData);

                  SharedCrossProcessData sharedCrossProcessData = com.melsabex.introscope.agent.correlation.CrossProcessCorrelationAdmin.getCrossProcessCorrelationCache();
                  sharedCrossProcessData.allowedIncreaseComponentId();
                  sharedCrossProcessData.removeParamOut("Caller Component ID");
                  logger.isDebugEnabled();
                  if (data != null)
                  {
                        // The traced method's return value is the Task that the continuation is
                        // attached to.
                        object invocationObject = data.getInvocationReturnValueAsObject();

                        // The start cursor for this tracer index is the element that the metric
                        // command reports against. Without it, nothing is scheduled and an error
                        // is logged.
                        WilyTransactionElement transactionElementsOfInterest = data.getStartCursorAt(tracerIndex) as WilyTransactionElement;

                        if (transactionElementsOfInterest != null)
                        {
                              // obtaining the name
                              string sName = this.getComponentName(data);

                              MetricCommand metricCommand = new MetricCommand.Builder().StartTime(data.getWallClockStartTime()).TransactionElement(transactionElementsOfInterest).InvocationData(data).Module(module).Agent(fAgent).Build();
                              IAsyncTaskCommand ttCommand = null;
                              bool isTransactionMarkedForCollection = com.melsabex.introscope.agent.filter.FilterController.isCurrentTransactionMarkedForCollection();
                              if (shouldDoTT)
                              {
                                    ProbeIdentification probe = data.getProbeInformation().getProbeIdentification();
                                    ttCommand = new TransactionTraceCommand.Builder().StartTime(data.getWallClockStartTime()).ClassName(probe.getRuntimeFullClassName()).MethodName(probe.getProbeMethodName()).FilterStatus(isTransactionMarkedForCollection).CorID(sharedCrossProcessData).ResourceName(sName).Agent(fAgent).Module(module).Build();
                              }
                              else
                              {
                                    // The shared no-op command keeps the continuation body the
                                    // same when transaction traces are off.
                                    ttCommand = AsyncTaskBlamePointTracer.NoOpTransactionTraceCommand;
                              }

                              // Action<Object> can be passed where ContinueWith expects
                              // Action<Task> because Action's type parameter is contravariant.
                              // Both commands run with the completed task.
                              Action<Object> action = (asyncTask) =>
                              {
                                    metricCommand.execute(asyncTask);
                                    ttCommand.execute(asyncTask);
                              };

                              try
                              {
                                    // Resolved lazily on the first end trace: the
                                    // ContinueWith(Action<Task>, TaskContinuationOptions) overload
                                    // of Task.
                                    if (continueMethodHandle == null)
                                    {
                                          taskType = Type.GetType("System.Threading.Tasks.Task");
                                          typeParamsForContinueWithAPI = new[] { Type.GetType("System.Action`1[System.Threading.Tasks.Task]"), Type.GetType("System.Threading.Tasks.TaskContinuationOptions"), };
                                          continueMethodHandle = taskType.GetMethod("ContinueWith", typeParamsForContinueWithAPI);
                                    }

                                    object[] paramList = new object[2];
                                    paramList[0] = action;
                                    // ExecuteSynchronously and PreferFairness are read as enum
                                    // values by reflection and OR-ed as integers into one options
                                    // value.
                                    paramList[1] = Convert.ToInt32(typeParamsForContinueWithAPI[1].GetField("ExecuteSynchronously").GetValue(null)) | Convert.ToInt32(typeParamsForContinueWithAPI[1].GetField("PreferFairness").GetValue(null));
                                    continueMethodHandle.Invoke(invocationObject, paramList);
                              }
                              catch (Exception e)
                              {
                                    // Any failure while scheduling, such as a null or non-Task
                                    // return value, is logged under the factory's module and not
                                    // rethrown.
                                    logger.error(ASingleInstanceTracerFactoryHC.kModule, String.Format("Failed to schedule the command Error Message:{0} Stack Trace: {1}", e.Message, e.StackTrace));
                              }
                        }
                        else
                        {
                              logger.error(module, "Unexpected the cursor is null");
                        }
                  }
            }

            /// <summary>
            /// These empty overrides stop the base class from offering transaction elements at
            /// start or end for this tracer.
            /// </summary>
            public override void offerNewTransactionInstanceElementOnEndTrace(int tracerIndex, IStackElement data, com.melsabex.introscope.agent.trace.cas.ITransactionElement newElement)
            {

            }

            public override void offerNewTransactionInstanceElementOnStartTrace(int tracerIndex, IStackElement data, com.melsabex.introscope.agent.trace.cas.ITransactionElement newElement)
            {

            }

            /// <summary>
            /// Returns the value fixed in the constructor.
            /// </summary>
            public override Boolean ITracerFactory_isShutoff()
            {
                  return shouldShutOff;
            }
      }
}
