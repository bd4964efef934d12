/*
 * Runs a repeating refresh-and-broadcast cycle for an agent on the agent's common heartbeat, with
 * subclasses supplying the hooks for each step. start adds the instance as a heartbeat behavior,
 * and each heartbeat call first attaches a server connection observer, then queues a refresh on
 * the shared async queue when no cycle is running. A refresh that returns true puts a bridge
 * command on the server connection's command queue, and that command's completion queues success
 * or failure handling back on the shared queue. A broadcasting flag, read and written under the
 * instance lock, stops a new cycle from starting while one is running. Connection down and up
 * events unregister and re-register the behavior.
 */
using System;

using com.melsabex.introscope.spec.server;
using com.melsabex.util.feedback;
using com.melsabex.introscope.spec.server.beans.agent;
using com.melsabex.util.heartbeat;
using com.melsabex.util.task;

namespace com.melsabex.introscope.agent.connection
{
    /// <summary>
    /// Subclasses provide the refresh work, the broadcast to the bridge service and the outcome
    /// handlers, while this class decides when and on which queue each one runs.
    /// </summary>
    public abstract class AbstractTimestampedCommand : ITimestampedRunnable
    {
        /// <summary>
        /// Trace tag shared by every trace call in this class and its nested classes.
        /// </summary>
        private static readonly Module kModule = new Module("AbstractTimestampedRunnable");

        /// <summary>
        /// The feedback channel is taken once from the agent here; every trace check afterwards
        /// goes through getFeedback.
        /// </summary>
        protected internal AbstractTimestampedCommand(IAgent agent)
        {
            fAgent = agent;
            setFeedback(agent.IAgent_getModuleFeedback());
        }

        /// <summary>
        /// A null name falls back to kDIStatusCheckedBehaviorName when the behavior is added to the
        /// heartbeat.
        /// </summary>
        protected internal abstract string  getName();

        protected internal abstract void  onRegister();

        protected internal abstract void  onUnregister();

        /// <summary>
        /// Only consulted when no cycle is running and no registration is pending, so it decides
        /// whether an ordinary heartbeat call starts a refresh.
        /// </summary>
        protected internal abstract bool checkExecuteCondition();

        /// <summary>
        /// Runs on the shared async queue; true sends a broadcast, while false ends the cycle at
        /// once by clearing the broadcasting flag.
        /// </summary>
        protected internal abstract bool executeOnAgent(IAgent agent);

        /// <summary>
        /// Used instead of executeOnAgent for the first refresh after each registerBehavior, and
        /// follows the same true or false rule.
        /// </summary>
        protected internal abstract bool executeOnAgentWhenRegistered(IAgent agent);

        /// <summary>
        /// Called from the bridge command's handleAgentCommand with the service the connection
        /// hands to that command.
        /// </summary>
        protected internal abstract void  brodcastToAgentBridgeService(IAgentBridgeService service);

        /// <summary>
        /// Runs on the shared async queue before the broadcasting flag is cleared, so no new cycle
        /// can start while it runs.
        /// </summary>
        protected internal abstract void  onBroadcastSuccess();

        protected internal abstract void  onBroadcastFailure();

        /// <summary>
        /// Asked after onBroadcastFailure: true keeps the flag set and marks a resend for the next
        /// heartbeat call, false ends the cycle.
        /// </summary>
        protected internal abstract bool forceRetry();

        protected internal virtual IAgent getAgent()
        {
            return fAgent;
        }

        public virtual void  start()
        {
            registerBehavior();
        }

        public virtual void  stop()
        {
            unregisterBehavior();
        }

        /// <summary>
        /// Each call takes one of three branches: attach the connection observer, resend a failed
        /// broadcast, or start a new refresh. Example after connectionUp: registerBehavior sets
        /// fHasJustRegistered, the next call queues a refresh even if checkExecuteCondition is
        /// false, the refresher calls executeOnAgentWhenRegistered, and a successful broadcast
        /// clears the flag so later calls depend on checkExecuteCondition again.
        /// </summary>
        public virtual void ITimestampedRunnable_execute(long nowInMillis)
        {
            if (getFeedback().isTraceEnabled(kModule))
            {
                getFeedback().trace(kModule, "Executing Behavior");
            }
            // The call that attaches the observer does nothing else, so the first refresh waits
            // for the next call. If the connection is null or the call throws, the flag stays
            // false and the next call tries again.
            if (!hasRegisteredConnectionListener)
            {
                IsengardServerConnectionManager isengardServerConnection = fAgent.IAgent_getIsengardServerConnection();

                if (isengardServerConnection != null)
                {
                    try
                    {
                        isengardServerConnection.addConnectionObserver(new AnonymousClassIServerConnectionNotification(this));
                        hasRegisteredConnectionListener = true;
                    }
                    catch (Exception)
                    {
                        // not rethrown
                    }
                }
            }
            else if (isBroadcasting())
            {
                if (getFeedback().isTraceEnabled(kModule)) {
                    getFeedback().trace(kModule, "Executing Behavior: Is Brodcasting");
                }
                // While a cycle is running and no retry is marked, the call does nothing and waits
                // for a completion item to clear the flag. A retry resends through a new bridge
                // command without calling executeOnAgent again.
                if (fRetry)
                {
                    if (getFeedback().isTraceEnabled(kModule)) {
                        getFeedback().trace(kModule, "Executing Behavior: Is Retrying");
                        }
                    // Cleared before queuing so that one forced retry produces exactly one resend.
                    fRetry = false;
                    fAgent.IAgent_getIsengardServerConnection().addToCommandQueue(new AAgentBridgeCommand(this));
                    return ;
                }
            }
            else
            {
                if (getFeedback().isTraceEnabled(kModule)) {
                    getFeedback().trace(kModule, "Executing Behavior: Is Not Broadcasting");
                }
                // A pending registration forces a refresh whatever checkExecuteCondition says.
                if (fHasJustRegistered || checkExecuteCondition())
                {
                    if (getFeedback().isTraceEnabled(kModule)) {
                        getFeedback().trace(kModule, "Executing Behavior: Executing refresh");
                    }
                    // Set before queuing so that heartbeat calls made before the refresher runs
                    // take the broadcasting branch and do not queue a second refresh.
                    setBroadcasting(true);
                    fAgent.IAgent_getSharedAsyncQueue().IExecutionQueue_addExecutableItem(new RefresherInBehavior(this,this));
                }
            }
        }

        /// <summary>
        /// Locked because the flag is written from heartbeat calls, queued items and connection
        /// events.
        /// </summary>
        private void  setBroadcasting(bool value_Renamed)
        {
            lock (this)
            {
                fIsBroadcasting = value_Renamed;
            }
        }

        private bool isBroadcasting()
        {
            lock (this)
            {
                return fIsBroadcasting;
            }
        }

        /// <summary>
        /// Resets every cycle flag so a later registerBehavior starts clean.
        /// hasRegisteredConnectionListener is left set, so the observer is not added a second time.
        /// </summary>
        private void  unregisterBehavior()
        {
            if (getFeedback().isTraceEnabled(kModule))
            {
                getAgent().IAgent_getModuleFeedback().trace(kModule, "Unregistering Behavior");
            }

            if (fBehaviorHandle != null)
            {
                fBehaviorHandle.close();
                fBehaviorHandle = null;
            }

            setBroadcasting(false);
            fHasJustRegistered = false;
            fRetry = false;
            onUnregister();
        }

        private void  registerBehavior()
        {
            if (getFeedback().isTraceEnabled(kModule)) {
                getFeedback().trace(kModule, "Registering Behavior");
                }

            IntervalHeartbeat theCommonHeartbeat = fAgent.IAgent_getCommonHeartbeat();
            // The null handle check makes a repeated registration do nothing. With no heartbeat,
            // nothing is added and onRegister is not called.
            if (theCommonHeartbeat != null && fBehaviorHandle == null)
            {
                long delay = KIntroscopeConstants_Fields.kAgentDefaultHarvestingPeriodInMillis;
                string name = getName();
                fBehaviorHandle = theCommonHeartbeat.addBehavior(this, (name==null)? kDIStatusCheckedBehaviorName : name, true, delay, false);
                // Makes the next cycle start without checkExecuteCondition and use
                // executeOnAgentWhenRegistered.
                fHasJustRegistered = true;
                onRegister();
            }
        }

        protected internal virtual void setFeedback(IModuleFeedbackChannel fFeedback)
        {
            this.fFeedback = fFeedback;
        }

        protected internal virtual IModuleFeedbackChannel getFeedback()
        {
            return fFeedback;
        }

        private IAgent fAgent;
        private IModuleFeedbackChannel fFeedback;
        private bool hasRegisteredConnectionListener = false;
        private bool fIsBroadcasting = false;
        private bool fHasJustRegistered = false;

        private bool fRetry = false;
        private const string kDIStatusCheckedBehaviorName = "AbstractTimestampedRunnable";
        private IRegisteredBehavior fBehaviorHandle;
        /// <summary>
        /// Links the behavior's life to the server connection: down removes it from the heartbeat
        /// and up adds it again.
        /// </summary>
        private class AnonymousClassIServerConnectionNotification:IServerConnectionNotification
        {
            public AnonymousClassIServerConnectionNotification(AbstractTimestampedCommand enclosingInstance)
            {
                InitBlock(enclosingInstance);
            }
            private void  InitBlock(AbstractTimestampedCommand enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }

            public AbstractTimestampedCommand Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }

            }
            public virtual void  connectionDown()
            {
                Enclosing_Instance.unregisterBehavior();
            }

            public virtual void  connectionUp()
            {
                Enclosing_Instance.registerBehavior();
            }
            private AbstractTimestampedCommand enclosingInstance;
        }

        /// <summary>
        /// Carries one broadcast through the server connection's command queue. The broadcast
        /// itself runs in handleAgentCommand, and the result comes back through
        /// onAgentCommandCompletion.
        /// </summary>
        private sealed class AAgentBridgeCommand:IAgentBridgeCommand, IAgentServiceCommand
        {
            public AAgentBridgeCommand(AbstractTimestampedCommand enclosingInstance)
            {
                InitBlock(enclosingInstance);
            }
            private void  InitBlock(AbstractTimestampedCommand enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }

            public AbstractTimestampedCommand Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }

            }
            public int fSuccess = 0;

            public void handleAgentCommand(IAgentBridgeService service)
            {
                if (Enclosing_Instance.getFeedback().isTraceEnabled(kModule)) {
                    Enclosing_Instance.getFeedback().trace(kModule, "Brodcasting to bridge service");
                    }
                Enclosing_Instance.brodcastToAgentBridgeService(service);
                if (Enclosing_Instance.getFeedback().isTraceEnabled(kModule)) {
                    Enclosing_Instance.getFeedback().trace(kModule, "Done Brodcasting to bridge service");
                    }
            }

            /// <summary>
            /// Any value other than kSuccess counts as failure. Both outcomes are handled on the
            /// shared async queue rather than in the completion call.
            /// </summary>
            public void onAgentCommandCompletion(int success)
            {
                fSuccess = success;
                if (success == IAgentServiceCommand_Fields.kSuccess)
                {
                    Enclosing_Instance.fAgent.IAgent_getSharedAsyncQueue().IExecutionQueue_addExecutableItem(new AnonymousClassIExecutableItem(this));
                    return ;
                }
                else
                {
                    Enclosing_Instance.fAgent.IAgent_getSharedAsyncQueue().IExecutionQueue_addExecutableItem(new AnonymousClassIExecutableItem1(this));
                }
            }
            private class AnonymousClassIExecutableItem:IExecutableItem
            {
                public AnonymousClassIExecutableItem(AAgentBridgeCommand enclosingInstance)
                {
                    InitBlock(enclosingInstance);
                }
                private void  InitBlock(AAgentBridgeCommand enclosingInstance)
                {
                    this.enclosingInstance = enclosingInstance;
                }

                public AAgentBridgeCommand Enclosing_Instance
                {
                    get
                    {
                        return enclosingInstance;
                    }

                }
                public void IExecutableItem_execute()
                {
                    // onBroadcastSuccess runs before the flag is cleared, so the next cycle cannot
                    // overlap it.
                    Enclosing_Instance.Enclosing_Instance.onBroadcastSuccess();

                    if (Enclosing_Instance.Enclosing_Instance.getFeedback().isTraceEnabled(kModule)) {
                        Enclosing_Instance.Enclosing_Instance.getFeedback().trace(kModule, "Setting Brodcasting");
                        }
                    Enclosing_Instance.Enclosing_Instance.setBroadcasting(false);
                    if (Enclosing_Instance.Enclosing_Instance.getFeedback().isTraceEnabled(kModule)) {
                        Enclosing_Instance.Enclosing_Instance.getFeedback().trace(kModule, "Brodcasting set to false");
                        }
                }

                public void IExecutableItem_executionAborted()
                {
                }

                public bool IExecutableItem_shouldStillExecute()
                {
                    return true;
                }
                private AAgentBridgeCommand enclosingInstance;
            }
            private class AnonymousClassIExecutableItem1:IExecutableItem
            {
                public AnonymousClassIExecutableItem1(AAgentBridgeCommand enclosingInstance)
                {
                    InitBlock(enclosingInstance);
                }
                private void  InitBlock(AAgentBridgeCommand enclosingInstance)
                {
                    this.enclosingInstance = enclosingInstance;
                }

                public AAgentBridgeCommand Enclosing_Instance
                {
                    get
                    {
                        return enclosingInstance;
                    }

                }
                public void IExecutableItem_execute()
                {
                    Enclosing_Instance.Enclosing_Instance.onBroadcastFailure();
                    // When forceRetry is true, the flag stays set and fRetry is marked, so the
                    // next heartbeat call queues a new bridge command.
                    if (!Enclosing_Instance.Enclosing_Instance.forceRetry())
                    {
                        if (Enclosing_Instance.Enclosing_Instance.getFeedback().isTraceEnabled(kModule)) {
                            Enclosing_Instance.Enclosing_Instance.getFeedback().trace(kModule, "Setting Brodcasting");
                            }
                        Enclosing_Instance.Enclosing_Instance.setBroadcasting(false);

                        if (Enclosing_Instance.Enclosing_Instance.getFeedback().isTraceEnabled(kModule)) {
                            Enclosing_Instance.Enclosing_Instance.getFeedback().trace(kModule, "Brodcasting set to false");
                            }
                    }
                    else
                        Enclosing_Instance.Enclosing_Instance.fRetry = true;
                }

                public void IExecutableItem_executionAborted()
                {
                }

                public bool IExecutableItem_shouldStillExecute()
                {
                    return true;
                }
                private AAgentBridgeCommand enclosingInstance;
            }
            private AbstractTimestampedCommand enclosingInstance;
        }

        /// <summary>
        /// Runs the refresh step of a cycle on the shared async queue and either hands the result
        /// on for broadcast or ends the cycle.
        /// </summary>
        private sealed class RefresherInBehavior:IExecutableItem
        {
            private void  InitBlock(AbstractTimestampedCommand enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }

            public AbstractTimestampedCommand Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }

            }

            internal AbstractTimestampedCommand fRunnable;

            public RefresherInBehavior(AbstractTimestampedCommand enclosingInstance, AbstractTimestampedCommand runnable)
            {
                InitBlock(enclosingInstance);
                fRunnable = runnable;
            }

            public void IExecutableItem_execute()
            {
                if (Enclosing_Instance.getFeedback().isTraceEnabled(kModule)) {
                    Enclosing_Instance.getFeedback().trace(kModule, "Executing Refresh Behavior");
                    }

                bool executedOnAgent = false;
                // The pending registration is used up here, so only the first refresh after
                // registration takes this path.
                if (Enclosing_Instance.fHasJustRegistered)
                {
                    Enclosing_Instance.fHasJustRegistered = false;
                    executedOnAgent = Enclosing_Instance.executeOnAgentWhenRegistered(Enclosing_Instance.fAgent);
                }
                else
                {
                    executedOnAgent = Enclosing_Instance.executeOnAgent(Enclosing_Instance.fAgent);
                }

                if (executedOnAgent)
                {
                    if (Enclosing_Instance.getFeedback().isTraceEnabled(kModule)) {
                        Enclosing_Instance.getFeedback().trace(kModule, "Adding for brodcast");
                        }
                    Enclosing_Instance.fAgent.IAgent_getIsengardServerConnection().addToCommandQueue(new AAgentBridgeCommand(enclosingInstance));
                }
                else
                {
                    // Nothing to broadcast, so the flag is cleared here; otherwise no later
                    // heartbeat call could start a new cycle.
                    Enclosing_Instance.setBroadcasting(false);
                }
            }

            public void IExecutableItem_executionAborted()
            {
            }

            public bool IExecutableItem_shouldStillExecute()
            {
                return true;
            }
            private AbstractTimestampedCommand enclosingInstance;
        }
    }
}
