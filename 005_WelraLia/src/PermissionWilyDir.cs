using System;
using System.Management;
using System.Collections;

namespace WelraLia
{
	/// <summary>
	///   This class implements application detection, and installing agent security rights
	/// </summary>
	internal class PermissionWilyDir
	{
		private Logger logger;

		/// <summary>
		/// Class constructor
		/// </summary>
		/// <param name="_logger">logger delegate</param>
		public PermissionWilyDir(Logger _logger)
		{
			logger = _logger;
		}

		/// <summary>
		/// Implement detection of process using WMI (windows management instrumention library)
		/// </summary>
		/// <param name="procname">process name</param>
		/// <returns>the resulting process that matches argument and references the user that owns it </returns>
		public ManagementObjectCollection IdentifyAppProcesses(string procname)
		{
			// set up a WMI string search for the passed in process name
			string src = "select * from Win32_Process where name='" + (procname ?? "").Replace("\\", "\\\\").Replace("'", "\\'") + "'";		
			System.Management.SelectQuery query = new System.Management.SelectQuery(src);
			logger.WriteLine("Searching for running instances of process: " + procname + "...");

			ManagementObjectCollection results;
			// Get runs the query when called, so the collection stays usable after the searcher is
			// disposed.
			using(ManagementObjectSearcher searcher = new ManagementObjectSearcher(query))
			{
				results = searcher.Get();
			}

			// there should h have been at least one process instance in the above list
			if (results.Count == 0)
			{
				string msg = "No active instances of the process " + procname + " were detected. " +
					"Access the application to reactivate the process, then rerun this.";
				throw new NoActiveInstanceException(msg);
			}
			return results;
		}

		/// <summary>
		/// Implement detection of process owner using WMI 
		/// </summary>
		/// <param name="procs">the resulting processes catalog retrieved from query </param>
		/// <returns>an array of owners usernames in the domain that owns the processs.</returns>
		public string[] IdentifyProcessOwners(ManagementObjectCollection procs)
		{
			// enumerate the returned matching processes, looking for the owner(s)
			logger.WriteLine(procs.Count + " process(es) found:\n");
			logger.WriteLine("PROCESS\t\tID\t\tUSER");
			logger.WriteLine("-------\t\t--\t\t----");
			ArrayList tempUserList = new ArrayList();

			string reserr;
			foreach (ManagementObject proc in procs)
			{
				// check each process that matched to find the owner
				string[] o = new string[2];
				// GetOwner fills o with the user in o[0] and the domain in o[1]; its return value
				// 0 means success.
				object result = proc.InvokeMethod("GetOwner",(object[])o);
				int errornum = System.Convert.ToInt32(result);
				// One process whose owner cannot be read aborts the whole detection instead of
				// being skipped.
				if (errornum != 0)
				{
					switch(errornum)
					{
						case 2:
							reserr="Access Denied";
							break;
						case 3:
							reserr="Insufficient Privilege";
							break;
						default:
							reserr="Other error";
							break;
					}
					string errstr = "Win32_Process GetOwner result: " + result + " " + reserr;
					throw new Exception(errstr);
				}
				string username = o[1] + "\\" + o[0];
				logger.WriteLine(proc["Name"] + "\t" + proc["ProcessId"] + "\t\t" + username);
				if (!tempUserList.Contains(username))
				{
					tempUserList.Add(username);
				}
			}

			// convert the array list to a string
			string userstr = "";
			foreach (string user in tempUserList)
			{
				userstr = userstr + user + ",";
			}
			userstr = userstr.TrimEnd(new char[]{','});
			string[] userstocheck = userstr.Split(new char[]{','});
			return userstocheck;
		}

		/// <summary>
		/// Run the Windows native "cacls" command to give the owner 
		/// full control of the Introscope agent wily folder.
		/// 
		/// This command permissions the directory for the user/group.
		/// </summary>
		/// <param name="username">name of the account in domain</param>
		/// <param name="wilydir">path of the wily agent directory</param>
		/// <returns>standard return code of running external process</returns>
		public int PermissionUserForDirectory(string username, string wilydir)
		{
			// Quotes are removed so neither the path nor the user name can end the quoted cacls
			// argument.
			string safeDir = (wilydir ?? "").Replace("\"", "");
			// A trailing backslash is doubled so it does not escape the closing quote, e.g. C:\ is
			// passed as "C:\\".
			if (safeDir.EndsWith("\\"))
			{
				safeDir = safeDir + "\\";
			}
			// /E edits the ACL instead of replacing it, /T recurses into subfolders, /C continues
			// on errors, and :F grants full control.
			string cacls_args = "\"" + safeDir + "\" /E /T /C /G \"" + (username ?? "").Replace("\"", "") + "\":F";

			logger.DebugWriteLine("About to execute command: cacls.exe " + cacls_args);

			// this process is ultimately given, by definition, the right to run this
			// permissioning tool. The tool itself always requires system level permissions,
			// such as admin to run. If this assumption is wrong, the cacls will fail.
			System.Diagnostics.Process p = new System.Diagnostics.Process();
			p.StartInfo.FileName = "cacls.exe";
			p.StartInfo.Arguments = cacls_args;
			p.EnableRaisingEvents = false;
			p.StartInfo.RedirectStandardOutput = true;
			p.StartInfo.RedirectStandardError = true;
			// set this property to false, otherwise we can't redirect streams
			p.StartInfo.UseShellExecute = false;

			// capture process output
			p.Start();
			// Reading stdout fully before stderr can deadlock if cacls fills the stderr pipe
			// first; stderr is read on its own thread while stdout is read, so neither pipe blocks the child.
			string stderr = null;
			System.Threading.Thread errReader = new System.Threading.Thread(delegate() { stderr = p.StandardError.ReadToEnd(); });
			errReader.Start();
			string stdout = p.StandardOutput.ReadToEnd();
			errReader.Join();

			p.WaitForExit();

			int error = p.ExitCode;
			logger.DebugWriteLine("PermissionUserForDirectory call cacls stdout..." + stdout);
			logger.DebugWriteLine("PermissionUserForDirectory call cacls stderr..." + stderr);
			logger.DebugWriteLine("PermissionUserForDirectory call cacls exitcode..." + error);

			if (error != 0)
			{
				logger.WriteLine("User " + username + " could not be given \"full control\" permissions\n on directory " + wilydir + ". The error was: \n" + stderr);
			}
			else
			{
				logger.WriteLine("User " + username + " was given \"full control\" permissions\n on directory " + wilydir + ".");
			}
			p.Close();
			return error;
		}

		/// <summary>
		/// Give the user the specified rights. This is done by the Operating System programmatically.
		/// SeProfileSingleProcessPrivilege - Profile single process
		/// SeSystemProfilePrivilege - Profile system performance 
		/// </summary>
		/// <param name="username">the username to give permission to</param>
		/// <returns>the rc 0 if it was successful, 1 if not</returns>
		public int PermissionUserForPerfmonCounters(string username)
		{
			LsaUtility lsaUtil = new LsaUtility(logger);

			// Both rights are always attempted, even when the first one fails.
			int rc = (int)lsaUtil.SetRight(username, "SeProfileSingleProcessPrivilege");
			logger.DebugWriteLine("Setting SeProfileSingleProcessPrivilege rc..." + rc);
			if (rc == 0)
			{
				logger.WriteLine("User " + username + " was assigned the right ");
				logger.WriteLine("\"Profile single process\" in the Local Security Policy settings.");
			}
			else
			{
				logger.WriteLine("Failed to assign the \"Profile single process\" right to user ");
				logger.WriteLine(username + " in the Local Security Policy settings.");
			}

			int rc2 = (int)lsaUtil.SetRight(username, "SeSystemProfilePrivilege");
			logger.DebugWriteLine("Setting SeSystemProfilePrivilege rc..." + rc2);
			if (rc2 == 0)
			{
				logger.WriteLine("User " + username + " was assigned the right ");
				logger.WriteLine("\"Profile system performance\" in the Local Security Policy settings.");
			}
			else
			{
				logger.WriteLine("Failed to assign the \"Profile system performance\" right to user ");
				logger.WriteLine(username + " in the Local Security Policy settings.");
			}

			// rc is 0 only if both have succeeded
			if (rc==0 && rc2==0)
			{
				return 0;
			}
			else
			{
				return 1;
			}
		}

		/// <summary>
		/// detect platform operating system name
		/// </summary>
		/// <returns>name of howe operating system is being identified</returns>
		private static string getOsName()
		{
			string r = "UNKNOWN";
			System.OperatingSystem OSInfo = System.Environment.OSVersion;
			switch (OSInfo.Platform)
			{
					// Platform is Windows 95, Windows 98, Windows 98 Second Edition, or Windows Me.
				case System.PlatformID.Win32Windows:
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
		public string getDefaultIISProcNameForThisPlatform()
		{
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
			// Unlike the console version, an unknown platform is only logged and an empty name is
			// returned, so the process search then looks for an empty name.
			if (procname == "")
			{
				logger.WriteLine("Could not determine a default IIS process name for the detected platform," + osname + ".");
			}
			logger.WriteLine("The default IIS process name " + procname + " will be used.");
			return procname;
		}

	}
}
