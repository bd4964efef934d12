/*
 * Carries a batch of app map edge data to the server and reports the outcome to one or more
 * sent-callbacks. handleAgentCommand pushes the batch through
 * IAppMapAgentService.handleUpdateEdgeData, and onAgentCommandCompletion is then handed the
 * resulting status code. Failures and connection outages advance the consecutive-problem counter
 * kept by AppMapService, which the node command shares; that counter throttles error logging and
 * can trigger a shutdown check. merge folds another edge command's data and callbacks into this
 * one, so a single send covers several batches.
 */
namespace com.melsabex.introscope.appmap.agent.connection;

using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.connection;
using com.melsabex.introscope.spec.agent.beans.appmap;
using com.melsabex.introscope.spec.server.beans.agent;
using com.melsabex.util.feedback;

public class DependencyMapEdgeCommand : IConsolidableAppMapAgentServiceCommand
{
    /// <summary>
    /// Both lists are kept by reference, and merge later appends to them. Every element of callback
    /// must be an ICallBackOnSent, or completion throws on the cast.
    /// </summary>
    public DependencyMapEdgeCommand(ListGlue callback, IModuleFeedbackChannel log, ListGlue data)
    {
        fCallbacks = callback;
        fData = data;
        fLog = log;
    }

    public DependencyMapEdgeCommand(ICallBackOnSent callback, IModuleFeedbackChannel log, ListGlue data)
    {
        fCallbacks = new ArrayListGlue();
        fCallbacks.add(callback);
        fData = data;
        fLog = log;
    }

    public virtual void handleAgentCommand(IAppMapAgentService service)
    {
        if (fLog.isTraceEnabled(kModule))
        {
            fLog.trace(kModule, "Sending metrics for " + SupportClass.CollectionToString(fData));
        }
        service.handleUpdateEdgeData(fData);
    }

    /// <summary>
    /// Only the undefined-error and connection-unavailable codes advance the counter. While next()
    /// returns less than the limit, the failure is logged. When it returns exactly the limit, one
    /// final message is written and evaluateShutdown runs; beyond the limit nothing is logged. With
    /// a limit of 3, the failure whose next() returns 3 logs the limit notice. Other non-success
    /// codes leave the counter untouched.
    /// </summary>
    public virtual void onAgentCommandCompletion(int success)
    {
        if (success == IAgentServiceCommand_Fields.kUndefinedError)
        {
            int errorCount = AppMapService.getConsecutiveProblems().next();
            if (errorCount < AppMapService.getMaxConsecutiveErrors())
            {
                fLog.error(kModule, "Cannot send " + SupportClass.CollectionToString(fData));
                fLog.debug(kModule, "This is the " + errorCount + " error");
            }
            else if (errorCount == AppMapService.getMaxConsecutiveErrors())
            {
                fLog.error(kModule, "Cannot send " + SupportClass.CollectionToString(fData));
                fLog.error(kModule, "Reached the limit of " + errorCount + " for reporting app map data send errors.  Additional errors will not be logged until at least one packet of app map data get successfully delivered");
                AppMapService.evaluateShutdown();
            }
        }
        else if (success == IAgentServiceCommand_Fields.kConnectionNotAvailable)
        {
            int unavailableCount = AppMapService.getConsecutiveProblems().next();
            if (unavailableCount < AppMapService.getMaxConsecutiveErrors())
            {
                if (fLog.isDebugEnabled(kModule))
                {
                    fLog.debug(kModule, "Rolling back data because connection is not available." + SupportClass.CollectionToString(fData));
                }
            }
            else if (unavailableCount == AppMapService.getMaxConsecutiveErrors())
            {
                fLog.error(kModule, "Reached the limit of " + unavailableCount + " for reporting app map data send errors.  Additional errors will not be logged until at least one packet of app map data get successfully delivered");
                AppMapService.evaluateShutdown();
            }
        }
        bool succeeded = success == IAgentServiceCommand_Fields.kSuccess;
        // A peek at or above the limit means logging was muted, so the resume notice is written
        // before reset sets the counter back.
        if (succeeded && AppMapService.getConsecutiveProblems().peek() >= AppMapService.getMaxConsecutiveErrors())
        {
            fLog.info(kModule, "A packet of data was successfully transmitted. Resuming logging for errors");
        }
        if (succeeded)
        {
            AppMapService.getConsecutiveProblems().reset();
        }
        IteratorGlue iterator = fCallbacks.iterator();
        while (iterator.hasNext())
        {
            ((ICallBackOnSent)iterator.next()).onSent(success == IAgentServiceCommand_Fields.kSuccess);
        }
    }

    /// <summary>
    /// Commands of any other type are ignored. The argument's lists are left as they were while
    /// this command's lists grow.
    /// </summary>
    public virtual void merge(IConsolidableAgentCommand command)
    {
        if (command is DependencyMapEdgeCommand)
        {
            fData.addAll(((DependencyMapEdgeCommand)command).fData);
            fCallbacks.addAll(((DependencyMapEdgeCommand)command).fCallbacks);
        }
    }

    public virtual string getKey()
    {
        return GetType().FullName;
    }

    private static Module kModule = new Module("AppMapEdgeCommand");
    private ListGlue fData;
    private ListGlue fCallbacks;
    private IModuleFeedbackChannel fLog;
}
