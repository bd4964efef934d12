/*
 * Traces SharePoint page invocations as components of the current transaction trace and supplies
 * site collection, site and page names as trace parameters. ITracer_startTrace formats and checks
 * a component name, registers this object as the invocation's parameter callback and adds the
 * component to the component tracer. ITracer_finishTrace removes the same name, read back from the
 * slot at tracerIndex. A boolean under kTracerInvalidFlag links the two calls, so an invocation
 * rejected at start is skipped at finish.
 */
using System;
using System.Reflection;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.blame;
using com.melsabex.introscope.agent.trace;
using com.melsabex.util.properties;
using com.melsabex.powerpack.SharePoint.agent.extensions.nameformatter.logger;
using com.melsabex.powerpack.SharePoint.agent.extensions.nameformatter.trace;
namespace com.melsabex.powerpack.SharePoint.agent.extensions.tracer {
    public class SPPageTransactionTracer : ASingleInstanceTracerFactory, IInvocationDataParameterCallback {

        /// <summary>
        /// Computed once in the constructor and returned unchanged by
        /// ITracerFactory_getReentrancyLevel.
        /// </summary>
        private ReentrancyLevel fReentrancyLevel;        

        public SPPageTransactionTracer (IAgent agent , AttributeListing parameters , ProbeIdentification probe , object sampleTracedObject) : base ( agent , parameters , probe , sampleTracedObject) {        
            fReentrancyLevel = calculateReentrancyLevel (ReentrancyLevel.kNone);
        }


        public override void ITracer_startTrace(Int32 tracerIndex, InvocationData data) {
            data.put(Kconstants_Feilds.kTracerInvalidFlag, Kconstants_Feilds.kFALSE);       
            // The formatted name is interned, so equal names from different invocations share one
            // string instance.
            String formattedComponentName = string.Intern(formatParameterizedName(data));        
            // Rejected when empty or when it holds any of four marker substrings; setting the flag
            // to true makes ITracer_finishTrace return without removing a component that was never
            // added.
            if (String.IsNullOrEmpty(formattedComponentName) || formattedComponentName.Contains(Kconstants_Feilds.kDoublePipe) || formattedComponentName.Contains(Kconstants_Feilds.kFOpenBrace) || formattedComponentName.Contains(Kconstants_Feilds.kColon) || formattedComponentName.Contains(Kconstants_Feilds.kPipeColon)){            
                data.put(Kconstants_Feilds.kTracerInvalidFlag, Kconstants_Feilds.kTRUE);
                return;               
            }                    
            // Makes this object the source of this invocation's parameters through
            // IInvocationDataParameterCallback_addParameters.
            data.setParameterCallback(this);
            data.setComponentNameAt(formattedComponentName, tracerIndex);
            getComponentTracer().addComponent(formattedComponentName, data);                                                        
        }

        public override void ITracer_finishTrace(Int32 tracerIndex, InvocationData data) {
            bool invalidForceTracer = (((bool)(data.get(Kconstants_Feilds.kTracerInvalidFlag))));
            if(invalidForceTracer) {
                if (SPLogger.Logger.isDebugEnabled()) {
                    SPLogger.Logger.debug(SPLogger.Module, "SPPageTransactionTracer: InvalidFlag is Set. Exiting ITracer_finishTrace");
                }
                return;
            }
                // Removal uses the name stored at tracerIndex by ITracer_startTrace, so the
                // component removed is the one that was added.
                getComponentTracer().removeComponent(data.getComponentNameAt((tracerIndex)));            
        }

        public override ReentrancyLevel ITracerFactory_getReentrancyLevel ()	{
            return fReentrancyLevel;
        }


        public override bool ITracerFactory_isShutoff () {
            // Always false: this tracer factory never reports itself as shut off.
            return false;
        }

        /// <summary>
        /// Copies the site collection, site and page values from the invocation data onto the
        /// agent's component tracer as extra parameters; the values are cast to String and passed
        /// as read, with no handling of empty values.
        /// </summary>
        static private void addComponentToTT(IAgent agent, InvocationData data) {
            ComponentTracer CompTracer = agent.IAgent_getComponentTracer();            
            CompTracer.addExtraParameter(Kconstants_Feilds.kSiteCollectionName, (String) data.get(Kconstants_Feilds.kSiteCollectionNameKey));
            CompTracer.addExtraParameter(Kconstants_Feilds.kSiteName, (String) data.get(Kconstants_Feilds.kSiteNameKey));
            CompTracer.addExtraParameter(Kconstants_Feilds.kPageName, (String) data.get(Kconstants_Feilds.kPageNameKey));            
        }    

        /// <summary>
        /// Null or empty values are replaced by string.Empty, so all three parameter keys are
        /// always written with non-null values; for example, a missing page name is stored as an
        /// empty string under kPageName.
        /// </summary>
        public void IInvocationDataParameterCallback_addParameters(InvocationData data, MapGlue parameters) {
            String siteCollectionName = (String)data.get(Kconstants_Feilds.kSiteCollectionNameKey);
            String siteName = (String) data.get(Kconstants_Feilds.kSiteNameKey);
            String pageName = (String) data.get(Kconstants_Feilds.kPageNameKey);
            if(String.IsNullOrEmpty(siteCollectionName)) {
                siteCollectionName = string.Empty;            
            }
            if(String.IsNullOrEmpty(siteName)) {
                siteName = string.Empty;            
            }        
            if(String.IsNullOrEmpty(pageName)) {
                pageName = string.Empty;            
            }        
            parameters.put(Kconstants_Feilds.kSiteCollectionName, siteCollectionName);
            parameters.put(Kconstants_Feilds.kSiteName, siteName);
            parameters.put(Kconstants_Feilds.kPageName, pageName);        
        }    
    }
}
