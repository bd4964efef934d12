/*
 * Sends a batch of app map vertex data through IAppMapAgentService.handleUpdateVertexData. Once
 * the send finishes, it tells each registered ICallBackOnSent whether the send succeeded. Its
 * completion handling mirrors the edge command and advances the same AppMapService
 * consecutive-problem counter, so edge and node failures together approach one shared limit. merge
 * consolidates commands by appending another node command's data and callbacks to this one.
 */
namespace com.melsabex.introscope.appmap.agent.connection;

using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.connection;
using com.melsabex.introscope.spec.agent.beans.appmap;
using com.melsabex.introscope.spec.server.beans.agent;
using com.melsabex.util.feedback;

public class DependencyMapNodeCommand : IConsolidableAppMapAgentServiceCommand
{
    public DependencyMapNodeCommand(ICallBackOnSent callback, IModuleFeedbackChannel log, ListGlue data)
    {
        fCallbacks = new ArrayListGlue();
        fCallbacks.add(callback);
        fData = data;
        fLog = log;
    }

    /// <summary>
    /// Both lists are kept by reference and are extended in place by merge. Each element of
    /// callbacks is cast to ICallBackOnSent at completion.
    /// </summary>
    public DependencyMapNodeCommand(ListGlue callbacks, IModuleFeedbackChannel log, ListGlue data)
    {
        fCallbacks = callbacks;
        fData = data;
        fLog = log;
    }

    public virtual void handleAgentCommand(IAppMapAgentService service)
    {
        if (fLog.isTraceEnabled(kModule))
        {
            fLog.trace(kModule, "Sending " + SupportClass.CollectionToString(fData));
        }
        service.handleUpdateVertexData(fData);
    }

    /// <summary>
    /// Undefined errors are logged at error level and outages only at debug level, each while the
    /// counter stays below the limit. The call whose next() equals the limit logs once more and
    /// calls evaluateShutdown. Later failures stay silent until a success resets the counter.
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
        // A success after muting, where peek reports a count at or above the limit, logs that
        // error logging resumes. Any success then resets the counter.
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
            ((ICallBackOnSent)iterator.next()).onSent(succeeded);
        }
    }

    public virtual void merge(IConsolidableAgentCommand command)
    {
        if (command is DependencyMapNodeCommand)
        {
            fData.addAll(((DependencyMapNodeCommand)command).fData);
            fCallbacks.addAll(((DependencyMapNodeCommand)command).fCallbacks);
        }
    }

    /// <summary>
    /// Every node command returns the same key, its type's full name, and that key differs from the
    /// edge command's key.
    /// </summary>
    public virtual string getKey()
    {
        return GetType().FullName;
    }

    private static Module kModule = new Module("AppMapNodeCommand");
    private ListGlue fData;
    private IModuleFeedbackChannel fLog;
    private ListGlue fCallbacks;
}
