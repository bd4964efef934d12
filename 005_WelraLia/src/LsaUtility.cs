using System;
using System.Text;
using System.Runtime.InteropServices;

namespace WelraLia
{
	/// <summary>
	///  This class provides capability to give local privilege to user account
	/// 
	/// 1. Given an account name, look up its SID
	/// 2. Obtain Local Security Authority (LSA) policy object 
	/// 3. Assign local right to the account name
	/// </summary>
	internal class LsaUtility
	{
		#region Private Members

		[DllImport("advapi32.dll")]
		private static extern uint LsaOpenPolicy(ref LSA_UNICODE_STRING SystemName, ref LSA_OBJECT_ATTRIBUTES ObjectAttributes, int DesiredAccess, out IntPtr PolicyHandle);

		[DllImport("advapi32.dll", SetLastError = true)]
		private static extern uint LsaAddAccountRights(IntPtr PolicyHandle,         // An open policy handle.
													   IntPtr AccountSid,           // The target SID.
													   LSA_UNICODE_STRING[] UserRights,  // The rights.
													   uint CountOfRights);         // The number of rights.

		[DllImport("advapi32")]
		public static extern void FreeSid(IntPtr pSid);

		[DllImport("advapi32.dll",SetLastError = true, CharSet = CharSet.Auto)]
		private static extern bool LookupAccountName(string lpSystemName, string lpAccountName, IntPtr psid, ref int cbsid, StringBuilder domainName, ref int cbdomainLength, ref int use);

		[DllImport("advapi32.dll")]
		private static extern bool IsValidSid(IntPtr pSid);
  
		[DllImport("advapi32.dll")]
		private static extern long LsaClose(IntPtr ObjectHandle);

		[DllImport("kernel32.dll")]
		private static extern int GetLastError();

		[DllImport("advapi32.dll")]
		private static extern uint LsaNtStatusToWinError(uint status);

		private enum LSA_AccessPolicy : long
		{
			POLICY_VIEW_LOCAL_INFORMATION = 0x00000001L,
			POLICY_VIEW_AUDIT_INFORMATION = 0x00000002L,
			POLICY_GET_PRIVATE_INFORMATION = 0x00000004L,
			POLICY_TRUST_ADMIN = 0x00000008L,
			POLICY_CREATE_ACCOUNT = 0x00000010L,
			POLICY_CREATE_SECRET = 0x00000020L,
			POLICY_CREATE_PRIVILEGE = 0x00000040L,
			POLICY_SET_DEFAULT_QUOTA_LIMITS = 0x00000080L,
			POLICY_SET_AUDIT_REQUIREMENTS = 0x00000100L,
			POLICY_AUDIT_LOG_ADMIN = 0x00000200L,
			POLICY_SERVER_ADMIN = 0x00000400L,
			POLICY_LOOKUP_NAMES = 0x00000800L,
			POLICY_NOTIFICATION = 0x00001000L
		}

		private struct LSA_UNICODE_STRING
		{
			public UInt16 Length;
			public UInt16 MaximumLength;
			public IntPtr Buffer;
		}
 
		private struct LSA_OBJECT_ATTRIBUTES
		{
			public int Length;
			public IntPtr RootDirectory;
			public LSA_UNICODE_STRING ObjectName;
			public uint Attributes;
			public IntPtr SecurityDescriptor;
			public IntPtr SecurityQualityOfService;
		}

		private Logger logger;
		#endregion

		/// <summary>
		/// Class constructor
		/// </summary>
		/// <param name="_logger">logger delegate</param>
		public LsaUtility(Logger _logger)
		{
			logger = _logger;
		}

		/// <summary>
		/// Assign local privileges to user account name
		/// </summary>
		/// <param name="accountName">user account name</param>
		/// <param name="privilegeName">privilege name</param>
		/// <returns>error code</returns>
		public long SetRight(string accountName, string privilegeName)
		{
			long rc = 0;
			IntPtr SID = IntPtr.Zero;
			int cbSid = 0;
			StringBuilder referencedDomainName = new StringBuilder();
			int cbReferencedDomainName = 0;
			int use = 0;
    
			// The first call passes a null SID buffer and zero sizes so the API fails and reports
			// the sizes it needs in cbSid and cbReferencedDomainName.
			LookupAccountName(string.Empty, accountName, SID, ref cbSid, referencedDomainName, ref cbReferencedDomainName, ref use);

			// Buffers are sized from the first call's output; the second lookup fills them.
			referencedDomainName = new StringBuilder(cbReferencedDomainName);
			// Unmanaged memory for the SID; it is released by Marshal.FreeHGlobal only on the success path
			// below.
			SID = Marshal.AllocHGlobal(cbSid);

			  // Obtain the SID of the user/group.
		  // Note that one may use LsaLookupNames to obtain the SID, if he or she knows the name.
			bool success = LookupAccountName(string.Empty, accountName, SID, ref cbSid, referencedDomainName, ref cbReferencedDomainName, ref use);

			logger.DebugWriteLine("LookupAccountName result = " + success);
			logger.DebugWriteLine("IsValidSid: " + IsValidSid(SID));
			logger.DebugWriteLine("LookupAccountName domainName: " + referencedDomainName. ToString());

			// On failure the error comes from GetLastError, so rc is a Win32 code; on the other
			// paths it comes from LsaNtStatusToWinError, so callers can treat every nonzero rc the
			// same way.
			if (!success)
			{
				rc = GetLastError();
				logger.WriteLine("Could not look up SID for account name. ");
				logger.WriteLine("The error code was: " + rc);
			}
			else
			{
				// Left all zero, this names no system, so LsaOpenPolicy opens the local machine's
				// policy.
				LSA_UNICODE_STRING lsaPolicyAccessRights = new LSA_UNICODE_STRING();
				// Every policy access bit is requested; opening the policy fails if the caller
				// lacks any one of them, which in practice means the caller must be an
				// administrator.
				int access = (int)(
					LSA_AccessPolicy.POLICY_AUDIT_LOG_ADMIN |
					LSA_AccessPolicy.POLICY_CREATE_ACCOUNT |
					LSA_AccessPolicy.POLICY_CREATE_PRIVILEGE |
					LSA_AccessPolicy.POLICY_CREATE_SECRET |
					LSA_AccessPolicy.POLICY_GET_PRIVATE_INFORMATION |
					LSA_AccessPolicy.POLICY_LOOKUP_NAMES |
					LSA_AccessPolicy.POLICY_NOTIFICATION |
					LSA_AccessPolicy.POLICY_SERVER_ADMIN |
					LSA_AccessPolicy.POLICY_SET_AUDIT_REQUIREMENTS |
					LSA_AccessPolicy.POLICY_SET_DEFAULT_QUOTA_LIMITS |
					LSA_AccessPolicy.POLICY_TRUST_ADMIN |
					LSA_AccessPolicy.POLICY_VIEW_AUDIT_INFORMATION |
					LSA_AccessPolicy.POLICY_VIEW_LOCAL_INFORMATION
					);

				// 2. Obtain the LSA policy handle; this is based on SYSTEM access

				IntPtr policyHandle = IntPtr.Zero;
				LSA_OBJECT_ATTRIBUTES objAttributes = new LSA_OBJECT_ATTRIBUTES();
				// A zero Length is accepted here because LsaOpenPolicy does not use the object
				// attributes.
				objAttributes.Length = 0;
				objAttributes.RootDirectory = IntPtr.Zero;
				objAttributes.Attributes = 0;
				objAttributes.SecurityDescriptor = IntPtr.Zero;
				objAttributes.SecurityQualityOfService = IntPtr.Zero;

				uint status = LsaOpenPolicy(ref lsaPolicyAccessRights, ref objAttributes, access, out policyHandle);
				// The NTSTATUS is turned into a Win32 error so that 0 means success and the value
				// can be logged next to GetLastError codes.
				rc = LsaNtStatusToWinError(status);

				if (rc != 0)
				{
					logger.WriteLine("Could not open local security policy.");
					logger.WriteLine("The error code was: " + rc);
				}
				else
				{
					// 3. Call the LsaAddAccountRights API to assign privilege to user account
					LSA_UNICODE_STRING[] userRights = new LSA_UNICODE_STRING[1];
					userRights[0] = new LSA_UNICODE_STRING();
					// The privilege name is copied to unmanaged UTF-16 memory; Length counts bytes
					// without the terminator, e.g. 31 chars gives Length 62 and MaximumLength 64.
					userRights[0].Buffer = Marshal.StringToHGlobalUni(privilegeName);
 					userRights[0].Length = (UInt16)(privilegeName.Length * 2);
					userRights[0].MaximumLength = (UInt16)((privilegeName.Length+1)*2);

					uint lsaRights = LsaAddAccountRights(policyHandle, SID, userRights, 1);
					rc = LsaNtStatusToWinError(lsaRights);            
					if (rc != 0)
					{
						logger.WriteLine("Could not give privilege " + privilegeName + " to user account " + accountName);
						logger.WriteLine("The error code was: " + rc);
					}
					// The handle is closed only when the open succeeded; the failure branch has no
					// handle to close.
					LsaClose(policyHandle);                       
				}
				Marshal.FreeHGlobal(SID);
			}
			return rc;
		}
	}
}
