/*
 * Adds a named component to the agent's component tracer when a traced call starts and removes it
 * when the call finishes. The name comes from formatting the invocation's parameters, and it is
 * interned. ITracer_startTrace rejects an empty or malformed name by setting an invalid flag in
 * the InvocationData. For an accepted name it registers this object as the parameter callback,
 * stores the name at the tracer index and adds the component. ITracer_finishTrace reads that flag
 * first and removes the component only for accepted names, so both calls must run on the same
 * InvocationData. The parameter callback copies site collection, site, page, web part class, web
 * part and list values into the trace's parameter map.
 */
using System;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.blame;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.introscope.spec.metric;
using com.melsabex.powerpack.SharePoint.agent.extensions.nameformatter.logger;
using com.melsabex.powerpack.SharePoint.agent.extensions.nameformatter.trace;
using com.melsabex.util.properties;


namespace com.melsabex.powerpack.SharePoint.agent.extensions.tracer
{
    /// <summary>	SPWebPartTransactionTracer is invoked based on Unique combination of SPsite,SPweb,SPList and RenderWebpart
    /// </summary>
    /// <seealso cref="com.wily.introscope.agent.trace.ASingleInstanceTracerFactory"/>
    public class SPWebPartTransactionTracer : ASingleInstanceTracerFactory, IInvocationDataParameterCallback
    {
        /// <summary>
        /// Computed once in the constructor from kNone and then returned unchanged by
        /// ITracerFactory_getReentrancyLevel for every call.
        /// </summary>
        private ReentrancyLevel fReentrancyLevel;

        public SPWebPartTransactionTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, System.Object sampleTracedObject)
            : base(agent, parameters, probe, sampleTracedObject)
        {
            fReentrancyLevel = calculateReentrancyLevel(ReentrancyLevel.kNone);
        }

        /* (non-Javadoc)
         * @see com.wily.introscope.agent.trace.ITracerFactory#ITracer_startTrace(int, com.wily.introscope.agent.trace.InvocationData)
         */

        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
            // Writing false before any validation means ITracer_finishTrace always finds a flag
            // under this key, whether or not the name is rejected below.
            data.put(Kconstants_Feilds.kTracerInvalidFlag, Kconstants_Feilds.kFALSE);

            // Send the data for descriptor also
            string componentName = string.Intern(formatParameterizedName(data));

            // A null or empty name, or one containing any of the four marker strings, is rejected.
            // Nothing is registered, so ITracer_finishTrace must see the flag and skip the
            // removal.
            if (string.IsNullOrEmpty(componentName) ||
                 componentName.Contains(Kconstants_Feilds.kDoublePipe) ||
                 componentName.Contains(Kconstants_Feilds.kFOpenBrace) ||
                 componentName.Contains(Kconstants_Feilds.kColon) ||
                 componentName.Contains(Kconstants_Feilds.kPipeColon))
            {
                data.put(Kconstants_Feilds.kTracerInvalidFlag, Kconstants_Feilds.kTRUE);
                return;
            }
            // Registered only for accepted names, so the agent can pull the site and web part
            // values through IInvocationDataParameterCallback_addParameters for this invocation.
            data.setParameterCallback((IInvocationDataParameterCallback)this);

            // Storing the name at this tracer's index lets ITracer_finishTrace retrieve the exact
            // same interned string to remove.
            data.setComponentNameAt(componentName, tracerIndex);
            // The InvocationData itself is passed as the component's parameter source, which is
            // why the parameter callback is set on it just before.
            getComponentTracer().addComponent(componentName, (IComponentParameterCallback)data);
        }

        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
            // Relies on ITracer_startTrace of the same invocation having stored the flag as a
            // boolean; a rejected start added no component, so there is nothing to remove.
            bool invalidFlag = (bool)data.get_Renamed(Kconstants_Feilds.kTracerInvalidFlag);
            if (invalidFlag)
            {
                if (SPLogger.Logger.isDebugEnabled())
                {
                    SPLogger.Logger.debug
                        (SPLogger.Module, "SPWebPartTransactionTracer: InvalidFlag is Set. Exiting ITracer_finishTrace");
                }
                return;
            }

            // Removes by the name ITracer_startTrace stored at this index, so each accepted
            // addComponent is matched by exactly one removeComponent.
            getComponentTracer().removeComponent(data.getComponentNameAt(tracerIndex));
        }

        public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
        {
            return fReentrancyLevel;
        }

        /// <summary>
        /// Returns false unconditionally, so this factory never reports itself as shut off.
        /// </summary>
        public override bool ITracerFactory_isShutoff()
        {
            return false;
        }

        private static void addComponentToTT(IAgent agent, InvocationData data)
        {
            ComponentTracer componentTracer = agent.IAgent_getComponentTracer();

            componentTracer.addExtraParameter(Kconstants_Feilds.kSiteCollectionName,
                (string)data.get_Renamed(Kconstants_Feilds.kSiteCollectionNameKey));
            componentTracer.addExtraParameter(Kconstants_Feilds.kSiteName,
                (string)data.get_Renamed(Kconstants_Feilds.kSiteNameKey));
            componentTracer.addExtraParameter(Kconstants_Feilds.kPageName,
                (string)data.get_Renamed(Kconstants_Feilds.kPageNameKey));
            componentTracer.addExtraParameter(Kconstants_Feilds.kWebPartClassName,
                (string)data.get_Renamed(Kconstants_Feilds.kWebPartClassNameKey));
            componentTracer.addExtraParameter(Kconstants_Feilds.kWebPartName,
                (string)data.get_Renamed(Kconstants_Feilds.kWebPartNameKey));
            if (!string.IsNullOrEmpty((string)data.get_Renamed(Kconstants_Feilds.kListNameKey)))
            {
                componentTracer.addExtraParameter(Kconstants_Feilds.kListName,
                   (string)data.get_Renamed(Kconstants_Feilds.kListNameKey));
            }
        }

        /// <summary>
        /// Fills the parameter map from values held in the InvocationData. Null or empty values for
        /// the first five keys become string.Empty, so those five keys are always written, while
        /// the list name is added only when it has text. Example: a null site value is put under
        /// kSiteName as an empty string, but a null list value leaves kListName out of the map
        /// entirely.
        /// </summary>
        public void IInvocationDataParameterCallback_addParameters(
                InvocationData data,
                MapGlue parameters)
        {
            string tempSiteCollectionParameterName = (string)data.get_Renamed(Kconstants_Feilds.kSiteCollectionNameKey);
            string tempSiteParameterName = (string)data.get_Renamed(Kconstants_Feilds.kSiteNameKey);
            string tempPageParameterName = (string)data.get_Renamed(Kconstants_Feilds.kPageNameKey);
            string tempWebPartClassParameterName = (string)data.get_Renamed(Kconstants_Feilds.kWebPartClassNameKey);
            string tempWebPartClassNameParameterName = (string)data.get_Renamed(Kconstants_Feilds.kWebPartNameKey);
            string tempListNameKey = (string)data.get_Renamed(Kconstants_Feilds.kListNameKey);
            if (string.IsNullOrEmpty(tempSiteCollectionParameterName))
                tempSiteCollectionParameterName = (string.Empty);
            if (string.IsNullOrEmpty(tempSiteParameterName))
                tempSiteParameterName = (string.Empty);
            if (string.IsNullOrEmpty(tempPageParameterName))
                tempPageParameterName = (string.Empty);
            if (string.IsNullOrEmpty(tempWebPartClassParameterName))
                tempWebPartClassParameterName = (string.Empty);
            if (string.IsNullOrEmpty(tempWebPartClassNameParameterName))
                tempWebPartClassNameParameterName = (string.Empty);
            parameters.put((Kconstants_Feilds.kSiteCollectionName), tempSiteCollectionParameterName);
            parameters.put((Kconstants_Feilds.kSiteName), tempSiteParameterName);
            parameters.put((Kconstants_Feilds.kPageName), tempPageParameterName);
            parameters.put((Kconstants_Feilds.kWebPartClassName), tempWebPartClassParameterName);
            parameters.put((Kconstants_Feilds.kWebPartName), tempWebPartClassNameParameterName);
            if (!string.IsNullOrEmpty(tempListNameKey))
                parameters.put(Kconstants_Feilds.kListName, tempListNameKey);
        }
    }
    internal sealed class TotalElapsedDurationTimestampObject {

        public int totalElapsedTime;
        public long lastTimestampInMilliseconds;
    }
}
