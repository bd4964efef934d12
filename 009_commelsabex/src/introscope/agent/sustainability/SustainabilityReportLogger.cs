/*
 * Writes lists of sustainability report entries to comma-separated files in a directory taken from
 * agent configuration. The constructor reads the current properties through onChange, which is
 * also the configuration-listener callback. onChange resolves a relative directory against the
 * agent's resource and stores the result in a volatile field that log reads. Each log call creates
 * a new file named after the current time in milliseconds and writes a header row followed by one
 * row per entry. Any failure other than a thread abort is reported at debug level rather than
 * thrown.
 */
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util;
using com.melsabex.util.properties;
using com.melsabex.util.resource;
using System;
using System.Threading;

namespace com.melsabex.introscope.agent.sustainability
{
    public class SustainabilityReportLogger : IConfigurationListener, ISustainabilityReportLogger
    {
        internal const String kSustainabilityMetricsPropertyReportsBaseDir = "com.melsabex.introscope.agent.sustainabilitymetrics.report.basedir";
        /// <summary>
        /// Each report file gets this name with a millisecond prefix, e.g.
        /// "12345.MetricReport.cvs".
        /// </summary>
        const String baseFileName = "MetricReport.cvs";
        private IResource fResource;
        private IAgent fAgent;

        internal SustainabilityReportLogger(IAgent agent, IResource resource)
        {
            fAgent = agent;
            fResource = resource;
            // With a null agent no properties are read, and filePath stays null.
            if (fAgent != null)
                onChange(agent.IAgent_getIndexedProperties());
        }

        private volatile String filePath;

        public virtual void onChange(IndexedProperties newProps)
        {
            // If either the agent or the resource is null, the call changes nothing and filePath
            // keeps its previous value.
            if (fAgent != null && fResource != null)
            {
                String path = newProps.getTrimmedProperty(kSustainabilityMetricsPropertyReportsBaseDir);
                // A missing property turns report writing off by clearing filePath.
                if (path == null)
                {
                    fAgent.IAgent_getModuleFeedback().debug(SustainabilityService.kModule,
                            "The property " + kSustainabilityMetricsPropertyReportsBaseDir +
                            " is not specified. Reports will not be written for sustainability metrics");
                    filePath = null;
                    return;
                }
                FileGlue file = new FileGlue(path);
                bool isAbsolutePath = file.isAbsolute();
                // A relative directory such as "reports" is resolved against fResource's location
                // through FileBasedResource, so the stored path no longer depends on the working
                // directory.
                if(!isAbsolutePath){
                    IResource resource = FileBasedResource.getRelativeResource(path,fResource);
                    path = resource.IResource_getLocation();
                }
                fAgent.IAgent_getModuleFeedback().warn(SustainabilityService.kModule,
                        "The metric reports will be written to " + path);
                // The field is volatile, so a log call on another thread sees the latest
                // directory.
                this.filePath = path;
            }
        }

        public virtual void log(ListGlue result)
        {
            try
            {
                String filename = SystemGlue.currentTimeMillis() + "." + baseFileName;
                FileGlue file = new FileGlue(this.filePath, filename);

                // FileMode.Create overwrites a file of the same name if one already exists.
                System.IO.FileStream stream = new System.IO.FileStream(file.getAbsolutePath(), System.IO.FileMode.Create);
                PrintWriterGlue writer = new PrintWriterGlue(stream);
                // The seven header columns match the order of the writes in the loop below.
                writer.WriteLine("Runtime Class Name,Class Name,Method Name, Number of Tracers, Total time traced (ns), Total time in tracers (ns), percentage overhead");
                IteratorGlue i = result.iterator();
                while (i.hasNext())
                {
                    // An element that is not a SustainabilityReportEntry throws
                    // InvalidCastException, which the general catch below logs.
                    SustainabilityReportEntry e = (SustainabilityReportEntry)i.next();
                    writer.Write(e.getInfo().getProbeIdentification().getRuntimePackageAndClassName());
                    writer.Write(",");
                    writer.Write(e.getInfo().getProbeIdentification().getProbeClassName());
                    writer.Write(",");
                    writer.Write(e.getInfo().getProbeIdentification().getProbeMethodName());
                    writer.Write(",");
                    writer.Write(e.getInfo().getTracerCount());
                    writer.Write(",");
                    writer.Write(e.getTotal());
                    writer.Write(",");
                    writer.Write(e.getInTracers());
                    writer.Write(",");
                    writer.WriteLine(e.getPercentage());
                }
                // The writer is flushed before the stream so that its buffered text reaches the
                // stream before the close.
                writer.Flush();
                stream.Flush();
                stream.Close();
            }
            catch (ThreadAbortException e)
            {
                // A thread abort is rethrown so that the general catch below does not swallow it.
                throw e;
            }
            catch (Exception e)
            {
                // Other failures only produce a debug message, and the caller gets no exception.
                fAgent.IAgent_getModuleFeedback().debug(SustainabilityService.kModule, "error while writing sustainability report", e);
            }

        }
    }
}
