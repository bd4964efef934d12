using System;
using System.Management;
using System.Collections;

namespace WelraLia
{
	/// <summary>
	///   This class implements WMI search for Performance groups 
	/// </summary>
	internal class PerformanceGroup
	{
		private Logger logger;

		private string domainName;

		/// <summary>
		/// Class constructor
		/// </summary>
		/// <param name="_logger">logger delegate</param>
		public PerformanceGroup(Logger _logger)
		{
			logger = _logger;

			// The machine name is the domain part of local accounts and groups in WMI paths, so
			// only local groups are searched.
			domainName = Environment.MachineName;
		}

		/// <summary>
		/// verify users are defined in group
		/// </summary>
		/// <param name="groupName">name of group defined in computer management</param>
		/// <param name="userArray">array of users</param>
		public void VerifyUsersInGroup(string groupName, string[] userArray)
		{
			// Builds a WQL condition such as
			// GroupComponent="Win32_Group.Domain='HOST',Name='Performance Monitor Users'" that
			// selects the group's member links.
			System.Text.StringBuilder str_build = new System.Text.StringBuilder("GroupComponent=");
			str_build.Append('"');
			str_build.Append("Win32_Group.Domain=");
			str_build.Append("'");
			str_build.Append(domainName);
			str_build.Append("'");
			str_build.Append(",Name=");
			str_build.Append("'");
			str_build.Append(groupName);
			str_build.Append("'");
			str_build.Append('"');
			SelectQuery query = new SelectQuery("Win32_GroupUser", str_build.ToString());
			logger.WriteLine("");
			logger.DebugWriteLine("Searching " + str_build.ToString());
			string missingUsers = "";
			try
			{
				ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);
				ArrayList usersInGroup = new ArrayList();
				foreach (ManagementObject FoundObject in searcher.Get())
				{
					ManagementPath oPath = new ManagementPath(FoundObject["PartComponent"].ToString());
					logger.DebugWriteLine("found path class " + oPath.ClassName);
					//get the Name value from the WMI path
					String fullUsername = oPath.RelativePath;
					// A member path looks like Win32_UserAccount.Domain="X",Name="Y"; the second
					// comma part holds the name. A name that contains a comma would be cut short
					// here.
					string[] userArray2 = fullUsername.Split(new char[]{','});
					//userArray2[1] = ...Name="Administrator"
					string username = userArray2[1].Substring(userArray2[1].IndexOf("=")+1).Replace('"',' ').Trim();
					logger.DebugWriteLine("found username " + username);
					usersInGroup.Add(username);
				}

				//check that username matches one of user list and username has privilege
				for (int i = 0; i < userArray.Length; i++)
				{
					String fullUsername = userArray[i].Substring(userArray[i].IndexOf('\\')+1);
					logger.DebugWriteLine("verify supplied username " + fullUsername);
					bool groupSecurityExists = false;

					for(int j = 0; j < usersInGroup.Count ; j++)
					{
						// Comparison is ordinal and case-sensitive.
						if(fullUsername.Equals(usersInGroup[j]))
						{
							groupSecurityExists=true;
						}
					}
					if (!groupSecurityExists)
					{
						if (missingUsers.Length==0)
						{
							missingUsers = userArray[i];
						}
						else
						{
							missingUsers = missingUsers + "," + fullUsername;
						}
					}
				}
			}
			catch (Exception ex)
			{
				logger.WriteLine(ex.ToString());
				Exception e = new Exception("Failed to verify users in group " + groupName);
				throw e;
			}
			// The missing-user check runs after the try block so NotInGroupException reaches the
			// caller unwrapped.
			if(missingUsers.Length > 0)
			{
				NotInGroupException e = new NotInGroupException("Following user(s) are not defined in " + groupName + " group, you need to add them into the group manually: " + missingUsers);
				throw e;
			}
		}
	}
}
