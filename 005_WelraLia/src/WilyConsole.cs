/*
 * Command-line path for the tool: Main validates the arguments, creates a console logger with
 * debug output off, and hands the directory and process name to SetPermissions. SetPermissions
 * finds the owners of the running target process, gives each owner full control of the directory
 * and two profiling rights, and then checks that each owner is in the local "Performance Monitor
 * Users" group. VerifyEnvironment runs only the detection half and reports the result as a bool.
 * Failures are logged and end the run early instead of propagating. The static logger must be set
 * before either public method runs.
 */
using System;

namespace WelraLia
{
	/// <summary>
	///   This class implements an execution path for this program invoked as an executable
	/// </summary>
	internal class WilyConsole
	{
		/// <summary>
		/// Null until Main assigns it, so any other caller of SetPermissions or VerifyEnvironment
		/// must set it first.
		/// </summary>
		public static Logger logger;

		/// <summary>
		/// standard program entry point
		/// </summary>
		/// <param name="args">commandline arguments</param>
		private static void Main(string[] args)
		{
			// Runs before the logger exists, which works because checkArgs and usage write
			// straight to Console; on bad input usage ends the process with exit code 1.
			string appProcName = checkArgs(args);
			// checkArgs exits when args is empty, so index 0 is present here.
			string wilyDir = args[0];
			logger = new Logger();
			logger.setDebug(false);

			SetPermissions(wilyDir, appProcName);
		}

		/// <summary>
		/// execute logic to permission folders
		/// </summary>
		/// <param name="wilyDir">introscope agent wily directory</param>
		/// <param name="appProcName">name of application process name</param>
		public static void SetPermissions(string wilyDir, string appProcName)
		{
			PermissionWilyDir setPerm = new PermissionWilyDir(logger);
			PerformanceGroup group = new PerformanceGroup(logger);

			string[] userstocheck;
			try
			{
				System.IO.DirectoryInfo dirInfo = new System.IO.DirectoryInfo(wilyDir);

				// A missing directory is only logged; the later steps still run against the path.
				if (dirInfo.Exists)
				{
					logger.DebugWriteLine("Directory exists..." + wilyDir);
				}
				else
				{
					logger.WriteLine("Directory doesn't exist..." + wilyDir);
				}

				// Reached only when the name is empty, for example an empty second argument; this
				// uses PermissionWilyDir's lookup, which logs instead of exiting when the platform
				// is unknown.
				if (appProcName.Equals(""))
				{
					appProcName = setPerm.getDefaultIISProcNameForThisPlatform();
				}

				// Throws NoActiveInstanceException when no matching process is running;
				// IdentifyProcessOwners throws a plain Exception if GetOwner fails for any
				// process.
				System.Management.ManagementObjectCollection appProcs = setPerm.IdentifyAppProcesses(appProcName);
				userstocheck = setPerm.IdentifyProcessOwners(appProcs);

				// loop over the list of users
				for (int i = 0; i < userstocheck.Length; i++)
				{
					// Both return codes are ignored, so a failure for one user neither stops the
					// loop nor reaches the caller.
					setPerm.PermissionUserForDirectory(userstocheck[i], wilyDir);
					setPerm.PermissionUserForPerfmonCounters(userstocheck[i]);
				}

			}
			catch (NoActiveInstanceException e)
			{
				// Only the message is logged for this expected case; other exceptions are logged
				// with ToString, which includes the stack trace.
				logger.WriteLine(e.Message);
				return;
			}
			catch (Exception e)
			{
				logger.WriteLine(e.ToString());
				return;
			}
			// now check that groups contain our users
			try 
			{
				// userstocheck is assigned only inside the first try, and every catch there
				// returns, so it is definitely set here.
				if (userstocheck.Length > 0)
				{
					// Throws NotInGroupException whose message lists every user not found in the
					// group.
					group.VerifyUsersInGroup("Performance Monitor Users", userstocheck);
				}
			}
			catch (NotInGroupException e)
			{
				logger.WriteLine(e.Message);
				return;
			}
			catch (Exception e)
			{
				logger.WriteLine(e.ToString());
				return;
			}
			logger.DebugWriteLine("OK");
		}

              /// <summary>
              /// execute logic to permission folders
              /// </summary>
              /// <param name="appProcName">name of application process name</param>
              public static bool VerifyEnvironment( string appProcName)
              {
                     // Grants nothing; it repeats the detection steps only so that a missing
                     // process or a failed owner lookup turns into false.
                     PermissionWilyDir setPerm = new PermissionWilyDir(logger);

                     try
                     {
                            if (appProcName.Equals(""))
                            {
                                   appProcName = setPerm.getDefaultIISProcNameForThisPlatform();
                            }

                            System.Management.ManagementObjectCollection appProcs = setPerm.IdentifyAppProcesses(appProcName);
                            // The owner list is discarded; the call is made for its exceptions.
                            setPerm.IdentifyProcessOwners(appProcs);

                     }
                     catch (NoActiveInstanceException e)
                     {
                            logger.WriteLine(e.Message);
                            return false;
                     }
                     catch (Exception e)
                     {
                            logger.WriteLine(e.ToString());
                            return false;
                     }
                     logger.DebugWriteLine("OK");
                     return true;
              }

              /// <summary>
		/// detect platform operating system name
		/// </summary>
		/// <returns>name of howe operating system is being identified</returns>
		private static string getOsName()
		{
			// Returns "UNKNOWN" for any platform or version not matched below.
			string r = "UNKNOWN";
			System.OperatingSystem OSInfo = System.Environment.OSVersion;
			switch (OSInfo.Platform)
			{
				// Platform is Windows 95, Windows 98, Windows 98 Second Edition, or Windows Me.
				case System.PlatformID.Win32Windows:
					// On Win32Windows the minor version picks the name: 0, 10 or 90.
					switch (OSInfo.Version.Minor)
					{
						case 0 :
							// 95
							r = "Windows 95";
							break;
						case 10 :
							// 98
							if (OSInfo.Version.Revision.ToString() == "2222A")  
							{
								r = "Windows 98 Second Edition"; 
							}
							else
							{
								r = "Windows 98"; 
							}
							break;
						case 90 :
							// Me:
							r = "Windows Me"; 
							break;
					}
					break;
				case System.PlatformID.Win32NT : 
					// Platform is Windows NT 3.51, -NT 4.0, -2000, -XP, or -2003
					switch (OSInfo.Version.Major)
					{
						// On Win32NT the major version picks the name: 5.1 gives "Windows XP", and
						// any 6.x gives "Windows Vista" because Major 6 ignores Minor.
						case 3 : 
							r = "Windows NT 3.51"; 
							break;
						case 4 : 
							r = "Windows NT 4.0"; 
							break;
						case 5 : 
							if (OSInfo.Version.Minor == 0) 
							{
								// 2000
								r = "Windows 2000";
							}
							else if (OSInfo.Version.Minor == 1) 
							{
								// XP
								r = "Windows XP";
							}
							else if (OSInfo.Version.Minor == 2) 
							{
								// 2003
								r = "Windows 2003";
							}
							break;
						case 6 : 
							r = "Windows Vista";
							break;
					}
					break;
			}
			return r;
		}

		/// <summary>
		/// detect process name based on operating system installed base
		/// </summary>
		/// <returns>name of process name</returns>
		private static string getDefaultIISProcNameForThisPlatform()
		{
			// Only four names give a process: 2003 and Vista give w3wp.exe, and 2000 and XP give
			// aspnet_wp.exe.
			string procname = "";			
			string osname = getOsName();

			if (osname == "Windows 2003" || osname == "Windows Vista")
			{
				procname = "w3wp.exe";
			}
			if (osname == "Windows 2000" || osname == "Windows XP")
			{
				procname = "aspnet_wp.exe";
			}
			if (procname == "")
			{
				// usage exits the process, so an unknown platform never returns an empty name from
				// here.
				usage("Could not determine a default IIS process name for the detected platform," + osname + ".");
			}
			// Printed on every call, since this method is reached only when no process name
			// argument was given.
			System.Console.WriteLine("No process name was specified.");
			System.Console.WriteLine("The default IIS process name " + procname + " will be used.");
			return procname;
		}

		/// <summary>
		/// Check argument supplied 
		/// </summary>
		/// <param name="args">array of argument strings</param>
		/// <returns>whether argument is set to usage</returns>
		private static string checkArgs(string[] args)
		{
			// Accepts one or two arguments: the directory, then an optional process name.
			if (args.Length < 1)
			{
				usage("Insufficient arguments.");
			}
			if (args.Length > 2)
			{
				usage("Too many arguments.");
			}
			string wilyDir = args[0];
			// "/?" prints the help with a blank error line and exits.
			if (wilyDir == "/?")
			{
				usage("");
			}
			// The file check comes first so that a path naming a file gets its own message instead
			// of "could not be found".
			if(System.IO.File.Exists(wilyDir))
			{
				usage ("The specified wily directory, " + wilyDir + ", was a file; it must be a directory.");
			}
			if(!System.IO.Directory.Exists(wilyDir))
			{
				usage ("The specified wily directory, " + wilyDir + ", could not be found.");
			}
			string appProcName = "";
			if (args.Length == 2)
			{
				appProcName = args[1];
			}
			else
			{
				// With one argument the platform default is chosen here, so Main passes on an
				// empty name only when the second argument is empty.
				appProcName = getDefaultIISProcNameForThisPlatform();
			}
			return appProcName;
		}

		/// <summary>
		/// print usage of this command
		/// </summary>
		/// <param name="errorString"></param>
		private static void usage(string errorString)
		{
			// Prints the error and the help text, then Environment.Exit(1), so callers never
			// continue after calling usage.
			Console.WriteLine(errorString);
			Console.WriteLine("Name:\t dorverel.exe");
			Console.WriteLine("    \t An Introscope Agent for .NET install utility that will:");
			Console.WriteLine("         - identify the user(s) owning the app process");
			Console.WriteLine("         - give the user(s) full control of the wily dir");
			Console.WriteLine("         - permission the user(s) to access perfmon counters");
			Console.WriteLine("");
			Console.WriteLine("Usage:\t dorverel.exe path_to_wily_dir [process name]");
			Console.WriteLine("");
			Console.WriteLine("Example: dorverel.exe C:\\Program Files\\Example Vendor\\Introscope\\wily");
			Console.WriteLine("");
			Console.WriteLine("Notes:   - This utility must be invoked by an administrator.");
			Console.WriteLine("         - Path may be relative or absolute.");
			Console.WriteLine("         - Process name must include file extension (.exe, etc.)");
			Console.WriteLine("         - If the process name is not specified, the IIS worker process");
			Console.WriteLine("           name will be used by default.");
			Console.WriteLine("         - If multiple instances of the same process are running under");
			Console.WriteLine("           different users, permissions will be added for each user.");
			Environment.Exit(1);
		}
	}
}
