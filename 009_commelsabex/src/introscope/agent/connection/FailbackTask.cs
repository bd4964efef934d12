/*
 * Periodically probes the primary (failback) server with a plain TCP connect while the agent is on
 * a failover server, and when the probe succeeds, sets the connection thread's lost-connection
 * flag and registers a one-shot observer that reports how the switch went.
 * scheduleFailbackAttempts must run first. It flags the connection thread and registers this task
 * with the heartbeat at the policy's retry interval, keeping the returned handle.
 * ITimestampedRunnable_execute does nothing until that handle is set, and it removes itself from
 * the heartbeat after a successful probe. Failed probes are counted in a static counter, and only
 * the first ten are logged.
 */
using com.melsabex.introscope.api;
using com.melsabex.isengard.api;
using com.melsabex.util;
using com.melsabex.util.clock;
using com.melsabex.util.container;
using com.melsabex.util.feedback;
using com.melsabex.util.heartbeat;
using com.melsabex.util.text;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.net;
using com.melsabex.dotnetglue.java.util;
using io=System.IO;
using sc=System.ComponentModel;
using System;

namespace com.melsabex.introscope.agent.connection
{
    internal class FailbackTask : ITimestampedRunnable
    {
        private IServerFailoverPolicy fFailoverPolicy;
        private ConnectionThread fConnectionThread;
        private IsengardServerConnectionManager fConnectionManager;
        private IntervalHeartbeat fHeartbeat;
        private IModuleFeedbackChannel fFeedback;
        private IStringLocalizer fLocalizer;
        private IRegisteredBehavior fHandle;

        private static Module sModule = new Module("Failback Task");
        /// <summary>
        /// Static, so all FailbackTask instances share one count; it is reset to zero only after a
        /// successful probe.
        /// </summary>
        private static int attemptCounter;

        /// <summary>
        /// Number of failed probes that get logged before logging goes quiet.
        /// </summary>
        private const int kMaxAttempt = 10;


        public FailbackTask(IServerFailoverPolicy failoverPolicy, ConnectionThread connectionThread,
                            IsengardServerConnectionManager connectionManager, IntervalHeartbeat heartbeat)
        {
            fFailoverPolicy = failoverPolicy;
            fConnectionThread = connectionThread;
            fConnectionManager = connectionManager;
            fHeartbeat = heartbeat;
            // Feedback channel and localizer are read from the manager once and reused for every
            // probe and message.
            fFeedback = connectionManager.getFeedbackChannel();
            fLocalizer = connectionManager.getStringLocalizer();
        }

        public virtual void scheduleFailbackAttempts()
        {
            fConnectionThread.setFailbackScheduled(true);

            // Converts the policy's seconds to milliseconds, for example 30 seconds gives 30000.
            long failbackIntervalInMillis = fFailoverPolicy.getFailbackRetryIntervalInSeconds()*1000;
            // The handle is stored only after addBehavior returns, which is why execute tests
            // isHandleSet before doing anything.
            setHandle(fHeartbeat.addBehavior((ITimestampedRunnable) this, "Failback Task", true,
                                                           failbackIntervalInMillis, false));
        }

        public virtual void ITimestampedRunnable_execute(long nowInMillis)
        {
            //we need to make sure that this is set, as the
            //heartbeat just runs the task anyway
            if (!isHandleSet())
            {
                // Skipping here means no probe is made and the attempt counter is left unchanged.
                return;
            }

            //if primary server is available permanently disconnect from this server
            if (isPrimaryEMAvailable(fFailoverPolicy.getFailbackServer()))
            {
                //add connection observer to notify us of successful reconnection and reset
                //the failback task, so that it can be used for a new connection
                fConnectionManager.addConnectionObserver((IServerConnectionNotification) new FailbackTask.FailbackStateNotification(fConnectionManager));
                // The observer is registered before the disconnect below is triggered, so it is
                // already listening for the down and up notifications that follow.
                fFailoverPolicy.notifyOfSuccessfulFailbackConnection();

                // Clears the flag set in scheduleFailbackAttempts.
                fConnectionThread.setFailbackScheduled(false);

                // This only raises the connection thread's lost-connection flag and does not close
                // anything here.
                disconnectFromFailoverEM();

                //remove from heartbeat
                fHeartbeat.removeBehavior(getHandle());

                //reset the attempt counter on successful connection.
                attemptCounter = 0;
            }
            else
            {
                //use attempt counter to count number of failed attempts we've made to
                //contact the primary EM; log only the first kMaxAttempt failed attempts
                attemptCounter++;

                // Trace: attempts 1 to 9 log a reconnect-failed message with the count. Attempt 10
                // logs that message plus a logging-stopped message. From 11 on nothing is logged,
                // but the counter keeps growing.
                if (attemptCounter <= kMaxAttempt)
                {
                    fFeedback.info
                        (sModule, fLocalizer
                          .IStringLocalizer_getFormattedLocalizedString
                            ("Agent_JIP_Protocol_Reconnect_Failed_Message",
                             fFailoverPolicy.getFailbackServer().ToString(),
                             IntegerGlue.toString(attemptCounter)));
                    if (attemptCounter == kMaxAttempt)
                    {
                        fFeedback.info(sModule, 
                                       fLocalizer
                                         .
                                         IStringLocalizer_getLocalizedString("Agent_JIP_Protocol_Reconnect_Logging_Stopped_Message"));
                    }
                }
            }
            return;
        }

        /// <summary>
        /// A probe counts as successful when the socket constructor returns without throwing. Any
        /// exception means false. The socket is closed in the finally block on both paths.
        /// </summary>
        private bool isPrimaryEMAvailable(ServerInstanceLocator serverLocator)
        {
            bool isEMAvailable = false;
            SocketGlue socket = null;
            try
            {
                socket = new SocketGlue(serverLocator.getHostName(), serverLocator.getPort());
                isEMAvailable = true;
                // Logged on every successful probe, before the socket is closed.
                fFeedback.info(sModule, fLocalizer
                                          .IStringLocalizer_getFormattedLocalizedString(
                                                                                        "Agent_Enterprise_Manager_Failback_Connection_Established_Message",
                                                                                        serverLocator.ToString()));
            }
            catch (Exception)
            {
                //Not doing anything here EM is not up yet so need to get out of
                // this.
                if (fFeedback.isTraceEnabled(sModule))
                {
                    // The message is built only when trace is enabled, which avoids string
                    // concatenation on every failed probe.
                    fFeedback.trace(sModule, ("Primary EM not available: " + serverLocator));
                }
            }
            finally
            {
                //closing the socket
                closeSocket(socket);
                //no need for the socket anymore.
            }
            return isEMAvailable;
        }


        private void disconnectFromFailoverEM()
        {
            fConnectionThread.setLostConnection(true);
        }


        /// <summary>
        /// Accepts null, since the probe leaves the socket null when the connect throws. An
        /// IOException from close is ignored so the probe result stands.
        /// </summary>
        private void closeSocket(SocketGlue socket)
        {
            if (socket != null)
            {
                try
                {
                    socket.close();
                }
                catch (io.IOException)
                {
                    ;
                }
            }
        }


        /// <summary>
        /// The handle is written by scheduleFailbackAttempts and read by the heartbeat's execute
        /// calls, so every access locks on this instance.
        /// </summary>
        private bool isHandleSet()
        {
            lock (this)
            {
                return getHandle() != null;
            }
        }

        private IRegisteredBehavior getHandle()
        {
            lock (this)
            {
                return fHandle;
            }
        }

        private void setHandle(IRegisteredBehavior handle)
        {
            lock (this)
            {
                fHandle = handle;
            }
        }

        /// <summary>
        /// One-shot observer created at the moment of failback. It captures the primary server and
        /// the server still connected at that time, so its messages name the right servers after
        /// the switch.
        /// </summary>
        private class FailbackStateNotification : IServerConnectionNotification
        {
            private IsengardServerConnectionManager fConnectionManager;
            private ServerInstanceLocator fPrimaryEM;
            private ServerInstanceLocator fFailoverEM;
            private IModuleFeedbackChannel fFeedback;
            private IStringLocalizer fLocalizer;

            public FailbackStateNotification(IsengardServerConnectionManager connectionManager)
            {
                fConnectionManager = connectionManager;
                fPrimaryEM = connectionManager.getFailoverPolicy().getFailbackServer();
                // Read before the disconnect is triggered, so this is the failover server being
                // left.
                fFailoverEM = connectionManager.getCurrentServer();
                fFeedback = connectionManager.getFeedbackChannel();
                fLocalizer = connectionManager.getStringLocalizer();
            }

            public virtual void connectionUp()
            {
                try
                {
                    // Success is logged only when the new connection really is to the primary. Any
                    // other connection is passed over silently.
                    if (fConnectionManager.isConnectedToPrimaryEM())
                    {
                        fFeedback.info(sModule, fLocalizer
                          .IStringLocalizer_getFormattedLocalizedString
                            (
                            "Agent_Enterprise_Manager_Failback_Successful_Message",
                            fPrimaryEM.ToString()));
                    }
                }
                finally
                {
                    // Removal sits in finally, so the observer detaches on the first up
                    // notification even if the check or the logging throws.
                    fConnectionManager.removeConnectionObserver(this);
                }
            }

            public virtual void connectionDown()
            {
                // Does not detach, so the observer stays registered until the next connectionUp.
                fFeedback.info(sModule, fLocalizer
                  .IStringLocalizer_getFormattedLocalizedString
                    (
                    "Agent_Enterprise_Manager_Failback_Cleanly_Disconnected_Message",
                    fFailoverEM.ToString()));
            }
        }
    }

}
