/*
 * Runs a monitoring worker as a Windows service and installs that service. Main hands one
 * SPMonitor to ServiceBase.Run. Its constructor sets up event logging, puts the agent profile path
 * into a process environment variable, and builds an SPMonitorManager with an unstarted thread on
 * its AnotherMain method. OnStart starts that thread and OnStop aborts it. ProjectInstaller and
 * SPMonitor.InitializeComponent both read the service name from SPMONITORSERVICENAME.
 */
using System;
using System.Diagnostics;
using System.ComponentModel;
using System.ServiceProcess;
using System.Reflection;
using System.Threading;
using com.melsabex.powerpack.SharePoint.agent.monitor;
using System.Configuration.Install;

namespace SPWindowsService
{
    static class MainProgram
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        public static void Main()
        {
            ServiceBase[] ServicesToRun;
            // Only one service instance is registered, so the static manager and thread in
            // SPMonitor belong to that single instance.
            ServicesToRun = new ServiceBase[] { new SPMonitor() };
            ServiceBase.Run(ServicesToRun);
        }
    }

    /// <summary>
    /// RunInstaller(true) lets the .NET installation utility find and run this installer when the
    /// assembly is installed.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : System.Configuration.Install.Installer
    {
        private System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller1;
        private System.ServiceProcess.ServiceInstaller serviceInstaller1;

        private System.ComponentModel.IContainer components = null;

        public ProjectInstaller()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The service name is taken from SPMONITORSERVICENAME, or the built-in default when that
        /// is unset or empty, and is used as both display name and service name.
        /// SPMonitor.InitializeComponent follows the same rule, so the installed name matches the
        /// runtime ServiceName only if the variable has the same value at install time and at run
        /// time.
        /// </summary>
        private void InitializeComponent()
        {
            this.serviceProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
            this.serviceInstaller1 = new System.ServiceProcess.ServiceInstaller();

            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;
            this.serviceInstaller1.Description = "Contoso APM Introscope service to monitor MOSS 2007 and 2010 and 2013. " 
                                    + "This monitors and reports MOSS 2007 and 2010 and 2013 performance and events.";
            String serviceName = System.Environment.GetEnvironmentVariable("SPMONITORSERVICENAME");
            if (String.IsNullOrEmpty(serviceName))
                serviceName = "Contoso Introscope SPMonitor";
            this.serviceInstaller1.DisplayName = serviceName;
            this.serviceInstaller1.ServiceName = serviceName;
            this.serviceInstaller1.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            this.Installers.AddRange(
                new System.Configuration.Install.Installer[] {
                                            this.serviceProcessInstaller1, 
                                            this.serviceInstaller1});
        }
    }

    public class SPMonitor : ServiceBase
    {
        private static string source = "Contoso Introscope SPMonitor";
        private static string logFile = "Application";

        private EventLog eventLog;

        private string LOCATION_ROOT = null;
        private string LOCATION_INTROSCOPEAGENT_PROFILE = null;

        private const string FILENAME_INTROSCOPEAGENT_PROFILE = "IntroscopeAgent.profile";

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Static, so the manager and its thread outlive any one SPMonitor object and are replaced
        /// if another SPMonitor is constructed.
        /// </summary>
        private static SPMonitorManager spmm = null;

        private static Thread thread = null;

        public SPMonitor()
        {
            // InitializeComponent creates eventLog, so it has to run before the try block below
            // uses it.
            InitializeComponent();

            // Creating an event source can fail when the account lacks the rights; that failure is
            // swallowed, and each later write is guarded on its own.
            try
            {
                if (!EventLog.SourceExists(source))
                {
                    EventLog.CreateEventSource(source, logFile);
                }
                eventLog.Source = source;
                eventLog.Log = logFile;
                eventLog.WriteEntry("In SPMonitor()", EventLogEntryType.Information);
            }
            catch (Exception e)
            {
            }

            // The field starts as null, so this branch always runs here.
            if (LOCATION_ROOT == null)
            {
                String path = Assembly.GetExecutingAssembly().Location;
                // Cuts two trailing path parts, first the file name and then its folder; for
                // example C:\x\agent\bin\svc.exe becomes C:\x\agent.
                for (int i = 0; i < 2; i++)
                {
                    path = path.Substring(0, path.LastIndexOf(System.IO.Path.DirectorySeparatorChar));
                }
                LOCATION_ROOT = path;
            }

            LOCATION_INTROSCOPEAGENT_PROFILE = LOCATION_ROOT + System.IO.Path.DirectorySeparatorChar + FILENAME_INTROSCOPEAGENT_PROFILE;

            // The profile path is placed in this process's environment before the manager and its
            // thread are created.
            Environment.SetEnvironmentVariable("com.melsabex.introscope.agentProfile", LOCATION_INTROSCOPEAGENT_PROFILE);
            spmm = new SPMonitorManager();

            // The thread is only created here; OnStart starts it.
            thread = new Thread(spmm.AnotherMain);
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                eventLog.WriteEntry("Starting SPMonitor service", EventLogEntryType.Information);
            }
            catch (Exception e)
            {
            }
            // Start sits outside the try, so an exception from it leaves OnStart uncaught.
            thread.Start();
        }

        protected override void OnStop()
        {
            try
            {
                eventLog.WriteEntry("Stopping SPMonitor service", EventLogEntryType.Information);
            }
            catch (Exception e)
            {
                // consume exception to continue cleanup
            }
            try
            {
                // Only SecurityException and ThreadStateException from Abort are caught and
                // logged; any other exception leaves OnStop.
                thread.Abort();
                try
                {
                    eventLog.WriteEntry("Stopped SPMonitor service", EventLogEntryType.Information);
                }
                catch (Exception e)
                {
                    // consume exception to continue cleanup
                }
            }
            catch (System.Security.SecurityException e)
            {
                try
                {
                    eventLog.WriteEntry("On stopping SPMonitor service exception: "
                        + e.Message, EventLogEntryType.Warning);
                }
                catch (Exception e1)
                {
                    // consume exception to continue cleanup
                }
            }
            catch (ThreadStateException e)
            {
                try
                {
                    eventLog.WriteEntry("On stopping SPMonitor service exception: "
                        + e.Message, EventLogEntryType.Warning);
                }
                catch (Exception e1)
                {
                    // consume exception to continue cleanup
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.eventLog = new System.Diagnostics.EventLog();
            ((System.ComponentModel.ISupportInitialize)(this.eventLog)).BeginInit();
            String serviceName = System.Environment.GetEnvironmentVariable("SPMONITORSERVICENAME");
            if (String.IsNullOrEmpty(serviceName))
                serviceName = "Contoso Introscope SPMonitor";
            this.ServiceName = serviceName;
            ((System.ComponentModel.ISupportInitialize)(this.eventLog)).EndInit();
        }
    }
}
