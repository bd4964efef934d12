/*
 * Builds a metric name for a probed SharePoint call by filling the placeholders in the incoming
 * name template. INameFormatter_format asks FormatterFactory for the path values of the invoked
 * object and splits the template with MetricComponentizer. Pages matching the layouts check are
 * collapsed into one layout-pages name. Otherwise the method substitutes web application, site
 * collection, site, page, list, class, method and web part values. Most substituted values are
 * also stored on the InvocationData under fixed keys, and any failure is logged through SPLogger
 * and yields an empty name.
 */
using System;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using System.Reflection;
using System.Text;
using com.melsabex.util;
using com.melsabex.powerpack.SharePoint.agent.extensions.nameformatter.logger;
using com.melsabex.powerpack.SharePoint.agent.extensions.nameformatter.utils;

using com.melsabex.util.feedback;

namespace com.melsabex.powerpack.SharePoint.agent.extensions.nameformatter.trace
{
    public class ANameFormatter : INameFormatter
    {
        /// <summary>
        /// The agent argument is accepted but not stored; the formatter keeps no state between
        /// calls.
        /// </summary>
        public ANameFormatter(IAgent agent)
        {

        }
       
        public string INameFormatter_format(string name, InvocationData Idata)
        {
            String[] pathHolders = null;
            try
            {
                Object oj = Idata.getInvocationObject();
                ProbeIdentification probeIdentification = Idata.getProbeInformation().getProbeIdentification();
                String methodName = probeIdentification.getProbeMethodName();
                String runTimeClassName = probeIdentification.getRuntimeSimpleClassName();
                String probedClassName = probeIdentification.getProbeClassName();
                String runTimeFullClassName = probeIdentification.getRuntimeFullClassName();

                if (SPLogger.Logger.isDebugEnabled())
                {
                    SPLogger.Logger.debug(SPLogger.Module, "ANameFormatter: RunTime Class is : " + runTimeFullClassName + " - Method :" + methodName + ", probed class is : " + probedClassName);
                    // The class mismatch is only reported when debug is on. Formatting below runs
                    // the same either way and uses the runtime simple class name for the class
                    // placeholder.
                    if (!probedClassName.Equals(runTimeFullClassName))
                    {
                        SPLogger.Logger.debug(SPLogger.Module, "ANameFormatter: Runtime and Probed classes should be same to get precise values. Make an entry in the pbd to probe this runtime class for this method. RunTime Class is : " + runTimeFullClassName + " - Method :" + methodName + ", probed class is : " + probedClassName);
                    }

                }


                // This is null when no recognised SharePoint class is found in the invoked
                // object's type hierarchy. That case, like a null componentized metric, ends in
                // the empty-string branch below.
                pathHolders = FormatterFactory.getPathHolders(Idata);

                ComponentizedMetric componentizedMetric = MetricComponentizer.GetComponentizedMetric(name);

                if (pathHolders != null && componentizedMetric != null)
                {
                    //Layout pages are not shown separately, they are clubbed under Layout Pages
                    if (pathHolders[Kconstants_Feilds.INDEX_PAGE] != null && pathHolders[Kconstants_Feilds.INDEX_PAGE].ToLower().Contains(Kconstants_Feilds.kLayoutsCheck))
                    {
                        // Keeps the text up to and including the first pipe constant and appends
                        // the layout-pages label. If the pipe first occurs at index 5, characters
                        // 0 to 5 are kept. With no pipe, IndexOf gives -1, the length becomes 0
                        // and the result is the label alone. The page value was lowercased before
                        // the check.
                        name = name.Substring(0, name.IndexOf(Kconstants_Feilds.kPipe) + 1);
                        name += Kconstants_Feilds.kLayoutPages;
                        return name;
                    }

                    // metricsArray receives the substituted values. templateArray is consulted by
                    // the final loop to find where each component's placeholder sits.
                    String[] metricsArray = componentizedMetric.GetComponentizedMetricArray();
                    String[] templateArray = componentizedMetric.GetComponentizedMetricArray();
 
                    // Runs only when the path values reach the list index and carry a non-empty
                    // list name. It replaces the first component equal to the web-parts path check
                    // with the lists constant, the list name and a pipe. The loop then stops, so
                    // later equal components are left as they were.
                    if (pathHolders.Length > Kconstants_Feilds.INDEX_LIST && !string.IsNullOrEmpty(pathHolders[Kconstants_Feilds.INDEX_LIST]))
                    {
                        if (componentizedMetric.Contains(Kconstants_Feilds.kWebPartsPathCheck))
                        {
                            for (int i = 0; i < metricsArray.Length; i++)
                            {
                                if (metricsArray[i] == Kconstants_Feilds.kWebPartsPathCheck)
                                {
                                    metricsArray[i] = new StringBuilder(Kconstants_Feilds.kListsConstant).Append(pathHolders[Kconstants_Feilds.INDEX_LIST]).Append(Kconstants_Feilds.kPipe).ToString();
                                    Idata.put(Kconstants_Feilds.kListNameKey, pathHolders[Kconstants_Feilds.INDEX_LIST]);
                                    break;
                                }
                            }

                        }
                    }
                    
                    // Each placeholder present in the template gets its value at the placeholder's
                    // index. Web application, site collection, site and page values are
                    // lowercased; class, method and web part names keep their case. A null path
                    // value in a lowercased slot throws NullReferenceException, which the catch
                    // below turns into an empty name.
                    if (componentizedMetric.Contains(Kconstants_Feilds.kWebApplicationPlaceholder))
                    {
                        metricsArray[componentizedMetric.GetComponentPlaceHolderIndex(Kconstants_Feilds.kWebApplicationPlaceholder)] = pathHolders[Kconstants_Feilds.INDEX_WEBAPPLICATION].ToLower();
                    }
                    if (componentizedMetric.Contains(Kconstants_Feilds.kSiteCollectionPlaceholder))
                    {
                        metricsArray[componentizedMetric.GetComponentPlaceHolderIndex(Kconstants_Feilds.kSiteCollectionPlaceholder)] = pathHolders[Kconstants_Feilds.INDEX_SITECOLLECTION].ToLower();
                        Idata.put(Kconstants_Feilds.kSiteCollectionNameKey, pathHolders[Kconstants_Feilds.INDEX_SITECOLLECTION].ToLower());
                    }
                    if (componentizedMetric.Contains(Kconstants_Feilds.kSiteNamePlaceholder))
                    {
                        metricsArray[componentizedMetric.GetComponentPlaceHolderIndex(Kconstants_Feilds.kSiteNamePlaceholder)] = pathHolders[Kconstants_Feilds.INDEX_SITE].ToLower();
                        Idata.put(Kconstants_Feilds.kSiteNameKey, pathHolders[Kconstants_Feilds.INDEX_SITE].ToLower());
                    }
                    if (componentizedMetric.Contains(Kconstants_Feilds.kPageNamePlaceholder))
                    {
                        metricsArray[componentizedMetric.GetComponentPlaceHolderIndex(Kconstants_Feilds.kPageNamePlaceholder)] = pathHolders[Kconstants_Feilds.INDEX_PAGE].ToLower();
                        Idata.put(Kconstants_Feilds.kPageNameKey, pathHolders[Kconstants_Feilds.INDEX_PAGE].ToLower());
                    }
                    if (componentizedMetric.Contains(Kconstants_Feilds.kClassNamePlaceholder))
                    {
                        metricsArray[componentizedMetric.GetComponentPlaceHolderIndex(Kconstants_Feilds.kClassNamePlaceholder)] = runTimeClassName;
                        Idata.put(Kconstants_Feilds.kWebPartClassNameKey, runTimeClassName);
                    }
                    if (componentizedMetric.Contains(Kconstants_Feilds.kMethodNamePlaceholder))
                    {
                        metricsArray[componentizedMetric.GetComponentPlaceHolderIndex(Kconstants_Feilds.kMethodNamePlaceholder)] = methodName;
                    }
                    if (componentizedMetric.Contains(Kconstants_Feilds.kWebPartNamePlaceholder))
                    {
                        metricsArray[componentizedMetric.GetComponentPlaceHolderIndex(Kconstants_Feilds.kWebPartNamePlaceholder)] = pathHolders[Kconstants_Feilds.INDEX_WEBPART];
                        Idata.put(Kconstants_Feilds.kWebPartNameKey, pathHolders[Kconstants_Feilds.INDEX_WEBPART]);
                    }


                    // 500 is only the starting capacity; longer names grow the buffer.
                    StringBuilder sb = new StringBuilder(500);

                    for (int i = 0; i < metricsArray.Length; i++)
                    {
                        // A placeholder the template repeats takes the value set at its first place.
                        int placeHolderIndex = componentizedMetric.GetComponentPlaceHolderIndex(templateArray[i]);
                        // With template components [A, x, A] where A's index lookup gives 0,
                        // positions 0 and 2 both emit metricsArray[0]. A component whose lookup is
                        // negative emits its own element i.
                        sb.Append(metricsArray[placeHolderIndex >= 0 ? placeHolderIndex : i]);
                    }

                    return sb.ToString();
                }
                else
                {
                    return String.Empty;
                }
            }
            catch (System.Exception ex)
            {
                // The exception is logged with its message and passed to the channel. The stack
                // trace is written again as debug text only when debug is enabled.
                SPLogger.Logger.error(SPLogger.Module, "ANameFormatter: Exception is " + ex.Message, ex);
                if (SPLogger.Logger.isDebugEnabled())
                {
                    SPLogger.Logger.debug(SPLogger.Module, "ANameFormatter: Exception at " + ex.StackTrace);
                }
                return String.Empty;
            }
            finally
            {
                pathHolders = null;
            }
        }
        



    }
}
