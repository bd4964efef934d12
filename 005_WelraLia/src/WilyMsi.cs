using System;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using System.Management;

namespace WelraLia
{
	///<summary>
	/// This class implements an execution path for this program when invoked as a custom action
	///</summary>
	public class WilyMsi
	{
		/// <summary>
		/// Set by each custom action entry point before any logging, because LogMsiMessage reads
		/// it.
		/// </summary>
		private static IntPtr hInstall;

		#region MSILogger
		[DllImport("msi.dll", CharSet = CharSet.Unicode)]
		private static extern int MsiCreateRecord(uint cParams);

		[DllImport("msi.dll", CharSet = CharSet.Unicode)]
		private static extern int MsiCloseHandle(IntPtr msiHandle);

		[DllImport("msi.dll", CharSet = CharSet.Unicode)]
		private static extern int MsiRecordSetString(IntPtr hRecord, int iField, string szValue);

		[DllImport("msi.dll", CharSet = CharSet.Unicode)]
		private static extern int MsiProcessMessage(IntPtr hInstall, INSTALLMESSAGE eMessageType, IntPtr hRecord);

		/// <summary>
		/// Prints and logs a message in the installation log file.
		/// </summary>
		/// <param name="idx">type of the message</param>
		/// <param name="szMessage">Message to log</param>
		public static void LogMsiMessage(INSTALLMESSAGE idx, string szMessage)
		{
			IntPtr hRecord =(IntPtr) MsiCreateRecord(1);
			// Field 0 is the record's format template; [1] is replaced by field 1 when the
			// installer shows the message.
			MsiRecordSetString(hRecord, 0, "WilyLog: [1]");
			MsiRecordSetString(hRecord, 1, "CustomAction Message... " + szMessage);
			MsiProcessMessage(hInstall, idx, hRecord);
			MsiCloseHandle(hRecord);
		}

		#endregion

              /// <summary>
              /// detects user and permissions wily directory
              /// </summary>
              /// <param name="msiInstall">msi installation instance</param>
              public static void SetPermissions(IntPtr msiInstall)
              {
					hInstall = msiInstall;
					MsiLogger logger = new MsiLogger();
                     // Property values longer than 255 characters do not fit and come back empty
                     // with a more-data result code.
                     StringBuilder retbuf = new StringBuilder(256);
                     int retBufSize = 256;

                     int Result = MsiGetProperty(hInstall, "INSTALLDIR", retbuf, ref retBufSize);
                     logger.WriteLine("MsiGetProperty INSTALLDIR:" + retbuf.ToString() + " rc:" + Result);
                     string wilyDir = retbuf.ToString();
                     // trim the trailing slash, the .net InstallDir dialog adds it
                     char[] charsToTrim = { '\\' };
                     // e.g. "C:\wily\" becomes "C:\wily" so the path matches the one built for
                     // cacls.
                     wilyDir = wilyDir.TrimEnd(charsToTrim);
                     
                     // The size is reset before each call because MsiGetProperty overwrites it
                     // with the length it returned.
                     retBufSize = 256;
                     Result = MsiGetProperty(hInstall, "IISPROCNAME", retbuf, ref retBufSize);
                     logger.WriteLine("MsiGetProperty IISPROCNAME:" + retbuf.ToString() + " rc:" + Result);
                     string appProcName = retbuf.ToString();

                     retBufSize = 256;
                     Result = MsiGetProperty(hInstall, "IISPROCUSER", retbuf, ref retBufSize);
                     logger.WriteLine("MsiGetProperty IISPROCUSER:" + retbuf.ToString() + " rc:" + Result);
                     string appProcUser = retbuf.ToString();

                     PermissionWilyDir setPerm = new PermissionWilyDir(logger);
                     PerformanceGroup group = new PerformanceGroup(logger);

                     string[] userstocheck;

                     try
                     {
                            System.IO.DirectoryInfo dirInfo = new System.IO.DirectoryInfo(wilyDir);

                            if (dirInfo.Exists)
                            {
                                   logger.WriteLine("Directory exists..." + wilyDir);
                            }
                            else
                            {
                                   logger.WriteLine("Directory doesn't exist..." + wilyDir);
                            }

                            // An explicitly configured user is permissioned first, even if no
                            // process instance is running afterwards.
                            if (!appProcUser.Equals(""))
                            {
                                   setPerm.PermissionUserForDirectory(appProcUser, wilyDir);
                                   setPerm.PermissionUserForPerfmonCounters(appProcUser);
                            }

                            if (appProcName.Equals(""))
                            {
                                   appProcName = setPerm.getDefaultIISProcNameForThisPlatform();
                            }

                            System.Management.ManagementObjectCollection appProcs = setPerm.IdentifyAppProcesses(appProcName);
                            userstocheck = setPerm.IdentifyProcessOwners(appProcs);

                            for (int i = 0; i < userstocheck.Length; i++)
                            {
                                   setPerm.PermissionUserForDirectory(userstocheck[i], wilyDir);
                                   setPerm.PermissionUserForPerfmonCounters(userstocheck[i]);
                            }
                     }
                     catch (NoActiveInstanceException e)
                     {
                            logger.WriteLine(e.Message);

                            // set a status flag so we can catch it in wix and not proceed.
                            Result = MsiSetProperty(hInstall, "WILY_SET_PERMISSIONS_RESULT", e.Message);
                            return;
                     }
                     catch (Exception e)
                     {
                            logger.WriteLine(e.ToString());

                            // set a status flag so we can catch it in wix and not proceed.
                            Result = MsiSetProperty(hInstall, "WILY_SET_PERMISSIONS_RESULT", e.Message);
                            return;
                     }
                     // now check that groups already contain our users
                     try
                     {
                            if (userstocheck.Length > 0)
                            {
                                   group.VerifyUsersInGroup("Performance Monitor Users", userstocheck);
                            }
                     }
                     catch (NotInGroupException e)
                     {
                            // set a status flag so we can catch it in wix and not proceed.
                            Result = MsiSetProperty(hInstall, "WILY_SET_PERMISSIONS_RESULT", e.Message);
                            logger.WriteLine(e.Message + " set prop rc: " + Result);
                            return;
                     }
                     catch (Exception e)
                     {
                            // set a status flag so we can catch it in wix and not proceed.
                            Result = MsiSetProperty(hInstall, "WILY_SET_PERMISSIONS_RESULT", e.Message);
                            logger.WriteLine(e.ToString() + " set prop rc: " + Result);
                            return;
                     }

                     // set a status flag so we can catch it in wix and proceed with install
                     Result = MsiSetProperty(hInstall, "WILY_SET_PERMISSIONS_RESULT", "OK");
              }

              /// <summary>
              /// verifies environment is setup correctly for the agent
              /// </summary>
              /// <param name="msiInstall"> msi installation instance</param>
              public static void VerifyEnvironment(IntPtr msiInstall)
              {
					hInstall = msiInstall;
					MsiLogger logger = new MsiLogger();
                     StringBuilder retbuf = new StringBuilder(256);
                     int retBufSize = 256;

                     int Result = MsiGetProperty(hInstall, "IISPROCNAME", retbuf, ref retBufSize);
                     logger.WriteLine("MsiGetProperty IISPROCNAME:" + retbuf.ToString() + " rc:" + Result);
                     string appProcName = retbuf.ToString();

                     retBufSize = 256;
                     // AdminUser and Privileged are only logged; their values are not used.
                     Result = MsiGetProperty(hInstall, "AdminUser", retbuf, ref retBufSize);
                     logger.WriteLine("MsiGetProperty AdminUser:" + retbuf.ToString() + " rc:" + Result);

                     retBufSize = 256;
                     Result = MsiGetProperty(hInstall, "Privileged", retbuf, ref retBufSize);
                     logger.WriteLine("MsiGetProperty Privileged:" + retbuf.ToString() + " rc:" + Result);

                     PermissionWilyDir setPerm = new PermissionWilyDir(logger);

                     try
                     {
                            if (appProcName.Equals(""))
                            {
                                   appProcName = setPerm.getDefaultIISProcNameForThisPlatform();
                            }


                            System.Management.ManagementObjectCollection appProcs = setPerm.IdentifyAppProcesses(appProcName);
                            setPerm.IdentifyProcessOwners(appProcs);

                     }
                     catch (NoActiveInstanceException e)
                     {
                            // set a status flag so we can catch it in wix and not proceed.
                            Result = MsiSetProperty(hInstall, "WILY_DETECT_ENV_RESULT", e.Message);
                            logger.WriteLine(e.Message + " set prop rc: " + Result);
                            return;
                     }
                     catch (Exception e)
                     {
                            // set a status flag so we can catch it in wix and not proceed.
                            Result = MsiSetProperty(hInstall, "WILY_DETECT_ENV_RESULT", e.Message);
                            logger.WriteLine(e.ToString() + " set prop rc: " + Result);
                            return;
                     }
                     // set a status flag so we can catch it in wix and proceed with install
                     Result = MsiSetProperty(hInstall, "WILY_DETECT_ENV_RESULT", "OK");
                     logger.WriteLine(" set prop rc: " + Result);
              }

		#region POInvocation_UsedNotForCSharp
		//MsiGetPropertyA
		//   UINT __stdcall MsiGetProperty(
		//   MSIHANDLE hInstall,         // installation handle
		//   LPCTSTR szName,             // property name
		//   LPCTSTR szValueBuf,         // value buffer
		//   DWORD* pchValueBuf          // in/out buffer character count
		//   );

		[DllImport("msi.dll", CharSet = CharSet.Unicode)]
		private static extern int MsiGetProperty(IntPtr hInstall, string szName, [Out]StringBuilder szValueBuf, ref int pchValueBuf);

		//   MsiSetProperty
		//   UINT __stdcall MsiSetProperty(
		//   MSIHANDLE hInstall,         // installation handle
		//   LPCTSTR szName,             // property name buffer
		//   LPCTSTR szValue,            // property value buffer
		//   )
		[DllImport("msi.dll", CharSet = CharSet.Unicode)]
		private static extern int MsiSetProperty(IntPtr hInstall, string szName, string szValue);
		#endregion
	}
}
