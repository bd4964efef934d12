/*
 * Finds the SharePoint path values for a probed call by walking the invoked object's type up
 * through its base types until it reaches a recognised class. Page classes go to
 * SharePointMetricsFactory.getPageMetricValues and web part classes to getWebpartMetricValues.
 * List view and list form web parts met on the way are remembered and passed along. Unrecognised
 * hierarchies, a probe method equal to kOnInit on a list web part, and any exception all give
 * null.
 */
using System;
using com.melsabex.introscope.agent.trace;

using System.Reflection;
using com.melsabex.powerpack.SharePoint.agent.extensions.nameformatter.utils;
using com.melsabex.powerpack.SharePoint.agent.extensions.nameformatter.logger;

namespace com.melsabex.powerpack.SharePoint.agent.extensions.nameformatter.trace
{
    class FormatterFactory
    {
        /// <summary>
        /// walks the type hierarchy of the invoked object and returns its path values
        /// </summary>
        public static String[] getPathHolders(InvocationData IData)
        {
            try
            {

                if (IData == null)
                {
                    return null;
                }

                Type lastDerivedClass = null;
                Object ob = IData.getInvocationObject();
                // A null invocation object throws here; the catch below logs it and null is
                // returned.
                Type type = ob.GetType();
                
                String methodName= IData.getProbeInformation().getProbeIdentification().getProbeMethodName();


                while (true)
                {
                    // For a list view or list form web part, a probed method equal to kOnInit ends
                    // the walk with null. Otherwise the type is recorded and the walk continues,
                    // so lastDerivedClass ends as the last such type met going upward, or null if
                    // none was met.
                    if (type.FullName.Equals(Kconstants_Feilds.kListViewWebPartClass) ||
                        type.FullName.Equals(Kconstants_Feilds.kListFormWebPartClass))
                    {
                        if (methodName.Equals(Kconstants_Feilds.kOnInit))
                        {
                            break;
                        }
                        else
                        {
                            lastDerivedClass = type; 
                        }
                    }
                    else if (type.FullName.Equals(Kconstants_Feilds.kASPWebControlObject))
                    {
                        //Custom Webpart, don't have enough information to get the path.
                        break;
                    }
                    else if (type.FullName.Equals(Kconstants_Feilds.kSPWebPartClass))
                    {
                        // The first web part base class reached decides the result.
                        // lastDerivedClass tells the metrics factory which list web part, if any,
                        // sat below it.
                        return SharePointMetricsFactory.getWebpartMetricValues(type, lastDerivedClass, IData);
                    }
                    else if (type.FullName.Equals(Kconstants_Feilds.kASPWebPartClass))
                    {
                        return SharePointMetricsFactory.getWebpartMetricValues(type, lastDerivedClass, IData);
                    }
                    else if (type.FullName.Equals(Kconstants_Feilds.kASPPageClass))
                    {
                        // Page classes need no derived type; only the matched class and the
                        // invocation data are passed.
                        return SharePointMetricsFactory.getPageMetricValues(type, IData);
                    }
                    else if (type.FullName.Equals(Kconstants_Feilds.kSPWebPartPageClass))
                    {
                        return SharePointMetricsFactory.getPageMetricValues(type, IData);
                    }
                    else if (type.FullName.Equals(Kconstants_Feilds.kUnsecuredLayoutsPageClass))
                    {
                        return SharePointMetricsFactory.getPageMetricValues(type, IData);
                    }
                    else if (type.FullName.Equals(Kconstants_Feilds.kSystemObject))
                    {
                        break;
                    }
                    // Each pass moves one level up the hierarchy. The kSystemObject check above is
                    // what ends a hierarchy with no match.
                    type = type.BaseType;
                }


            }
            catch (Exception ex)
            {
                // Errors are logged rather than rethrown, and control falls through to return
                // null.
                SPLogger.Logger.error(SPLogger.Module, "FormatterFactory: Exception is " + ex.Message,ex);
                if (SPLogger.Logger.isDebugEnabled())
                {
                    SPLogger.Logger.debug(SPLogger.Module, "FormatterFactory: Exception at " + ex.StackTrace);
                }
            }

            return null;
        }
    }
}
