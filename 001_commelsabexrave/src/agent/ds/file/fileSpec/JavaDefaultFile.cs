/*
 * Resolves the owner account of a file on Windows by opening the file for reading, asking advapi32
 * for the owner SID in the file handle's security descriptor, and turning that SID into a
 * "domain\name" string. getOwner manages the file handle and the native descriptor, while
 * LookupSid does the name lookup and retries once when its buffers are too small. A failure to
 * open the file or to look up the name gives a null owner rather than an exception.
 */
namespace com.melsabex.rave.agent.ds.file.fileSpec
{
	using com.melsabex.dotnetglue.java.io;
	using com.melsabex.dotnetglue.java.lang;
	using System;
	using System.IO;
	using System.Runtime.InteropServices;
	
	public class JavaDefaultFile
	{
        /// <summary>
        /// The owner SID pointer it returns points into the securityDescriptor block, which the
        /// caller must release with LocalFree once the SID is no longer needed.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError=true)]
        private static extern int GetSecurityInfo(IntPtr handle, SE_OBJECT_TYPE objectType,
          SECURITY_INFORMATION securityInfo,
          out IntPtr sidOwner, out IntPtr sidGroup,
          out IntPtr dacl, out IntPtr sacl, out IntPtr securityDescriptor);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool LookupAccountSid(String lpSystemName, IntPtr Sid,
               System.Text.StringBuilder lpName, ref uint cchName,
               System.Text.StringBuilder ReferencedDomainName, ref uint cchReferencedDomainName,
               out SID_NAME_USE peUse);

        private const int NO_ERROR = 0;
        /// <summary>
        /// Win32 code that LookupAccountSid sets when a name buffer is too small; the count
        /// arguments then hold the sizes it needs.
        /// </summary>
        private const int ERROR_INSUFFICIENT_BUFFER = 122;

        private const long serialVersionUID = 1L;
        private String filePath;

        [DllImport("advapi32", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool ConvertSidToStringSid(IntPtr sid, out IntPtr sidString);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern IntPtr LocalFree(IntPtr handle);

        private enum SE_OBJECT_TYPE
        {
            SE_UNKNOWN_OBJECT_TYPE = 0,
            SE_FILE_OBJECT,
            SE_SERVICE,
            SE_PRINTER,
            SE_REGISTRY_KEY,
            SE_LMSHARE,
            SE_KERNEL_OBJECT,
            SE_WINDOW_OBJECT,
            SE_DS_OBJECT,
            SE_DS_OBJECT_ALL,
            SE_PROVIDER_DEFINED_OBJECT,
            SE_WMIGUID_OBJECT,
            SE_REGISTRY_WOW64_32KEY
        }

        [Flags]
        private enum SECURITY_INFORMATION
        {
            OWNER_SECURITY_INFORMATION = 0x00000001,
            GROUP_SECURITY_INFORMATION = 0x00000002,
            DACL_SECURITY_INFORMATION = 0x00000004,
            SACL_SECURITY_INFORMATION = 0x00000008
        }

        private enum SID_NAME_USE
        {
            SidTypeUser = 1,
            SidTypeGroup,
            SidTypeDomain,
            SidTypeAlias,
            SidTypeWellKnownGroup,
            SidTypeDeletedAccount,
            SidTypeInvalid,
            SidTypeUnknown,
            SidTypeComputer
        }

        /// <summary>
        /// Only the path is stored, so a missing or locked file is only noticed when getOwner opens
        /// it.
        /// </summary>
        public JavaDefaultFile(String path)
        {
            filePath = path;
        }

        public virtual String getOwner()
        {
            String sidOwnerName = null;
            FileStream fs = null;
            IntPtr pSidOwner = System.IntPtr.Zero;
            IntPtr pSidGroup, pDacl, pSacl;
            IntPtr handleFree = System.IntPtr.Zero;  // Free this when done
            try
            {
                // FileShare.ReadWrite lets the open succeed while other processes still have the
                // file open for reading or writing.
                fs = System.IO.File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                if (fs != null)
                {
                    GetSecurityInfo(fs.Handle, SE_OBJECT_TYPE.SE_FILE_OBJECT,
                        SECURITY_INFORMATION.OWNER_SECURITY_INFORMATION
                        | SECURITY_INFORMATION.DACL_SECURITY_INFORMATION,
                        out pSidOwner, out pSidGroup,
                        out pDacl, out pSacl, out handleFree);
                        // The lookup must run here, before the finally block frees the descriptor,
                        // because pSidOwner points inside that memory.
                        sidOwnerName = LookupSid(pSidOwner);

                }
            }
            catch (Exception)
            {
                sidOwnerName = null;
            }
            finally {
                if (fs != null) {
                    LocalFree(handleFree);
                    fs.Close();
                }
            }
            return sidOwnerName;
        }

        public static String LookupSid(IntPtr pSid)
        {
            System.Text.StringBuilder name = new System.Text.StringBuilder();
            // A new StringBuilder starts with a small capacity, so the first call uses small
            // buffers. For example, with a 20-character account name the call fails with code 122
            // and sets cchName to the length it needs; the capacities are then raised and the call
            // is made a second time.
            uint cchName = (uint)name.Capacity;
            System.Text.StringBuilder referencedDomainName = new System.Text.StringBuilder();
            uint cchReferencedDomainName = (uint)referencedDomainName.Capacity;
            SID_NAME_USE sidUse;

            int err = NO_ERROR;
            if (!LookupAccountSid(null, pSid, name, ref cchName, referencedDomainName, ref cchReferencedDomainName, out sidUse))
            {
                err = Marshal.GetLastWin32Error();
                if (err == ERROR_INSUFFICIENT_BUFFER)
                {
                    err = NO_ERROR;
                    name.EnsureCapacity((int)cchName);
                    referencedDomainName.EnsureCapacity((int)cchReferencedDomainName);
                    if (!LookupAccountSid(null, pSid, name, ref cchName, referencedDomainName, ref cchReferencedDomainName, out sidUse)) {
                        err = Marshal.GetLastWin32Error();
                    }
                }
            }
            if (err == NO_ERROR) {
                // The domain and account are joined with a backslash, for example
                // "BUILTIN\Administrators". Accounts without a domain part give a string that
                // starts with the backslash.
                return referencedDomainName.ToString() + "\\" + name.ToString();
            }
            return null;
        }
    }
}
