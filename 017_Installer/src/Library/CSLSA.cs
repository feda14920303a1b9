/*
 * Grants a user right of the local security policy to an account through the LSA API. The account
 * name is turned into a SID, a policy handle is opened on the local machine, the right is added to
 * the account, and the handle is closed in finally. Any NTSTATUS other than success is turned into
 * a Win32 error code and thrown.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace Library
{
    /// <summary>
    /// Account rights of the local security policy (LSA), e.g. SeServiceLogonRight.
    /// </summary>
    public static class CSLSA
    {
        /// <summary>
        /// The layout must match the native structure; every field stays zero except Length, which
        /// SetRight fills in.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct LSA_OBJECT_ATTRIBUTES
        {
            public int Length;
            public IntPtr RootDirectory, ObjectName;
            public int Attributes;
            public IntPtr SecurityDescriptor, SecurityQualityOfService;
        }

        /// <summary>
        /// Length and MaximumLength are counted in bytes, and Length excludes the terminating null
        /// character.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct LSA_UNICODE_STRING
        {
            public ushort Length, MaximumLength;
            public string Buffer;
        }

        /// <summary>
        /// Adding rights needs name lookup on the policy, and creating an account is needed when
        /// the account has no policy entry yet.
        /// </summary>
        const int POLICY_CREATE_ACCOUNT = 0x10, POLICY_LOOKUP_NAMES = 0x800;

        [DllImport("advapi32.dll")]
        static extern uint LsaOpenPolicy(IntPtr systemName, ref LSA_OBJECT_ATTRIBUTES attributes, int access, out IntPtr handle);

        [DllImport("advapi32.dll")]
        static extern uint LsaAddAccountRights(IntPtr handle, byte[] sid, LSA_UNICODE_STRING[] rights, int count);

        [DllImport("advapi32.dll")]
        static extern uint LsaClose(IntPtr handle);

        [DllImport("advapi32.dll")]
        static extern int LsaNtStatusToWinError(uint status);

        public static void SetRight(string account, string right)
        {
            // Translate throws when the account name cannot be mapped to a SID.
            var sid = (SecurityIdentifier)new NTAccount(account).Translate(typeof(SecurityIdentifier));
            var sidBytes = new byte[sid.BinaryLength];
            sid.GetBinaryForm(sidBytes, 0);
            var attributes = new LSA_OBJECT_ATTRIBUTES { Length = Marshal.SizeOf(typeof(LSA_OBJECT_ATTRIBUTES)) };
            // A zero system name opens the policy of the local machine.
            Check(LsaOpenPolicy(IntPtr.Zero, ref attributes, POLICY_CREATE_ACCOUNT | POLICY_LOOKUP_NAMES, out IntPtr policy));
            try
            {
                // For example, SeServiceLogonRight has 19 characters, giving Length 38 and
                // MaximumLength 40.
                var rights = new[] { new LSA_UNICODE_STRING { Buffer = right, Length = (ushort)(right.Length * 2), MaximumLength = (ushort)(right.Length * 2 + 2) } };
                Check(LsaAddAccountRights(policy, sidBytes, rights, 1));
            }
            finally
            {
                // The handle is closed even when adding the right fails.
                LsaClose(policy);
            }
        }

        static void Check(uint status)
        {
            // Zero is the success status; any other value is thrown as a Win32Exception.
            if (status != 0)
                throw new Win32Exception(LsaNtStatusToWinError(status));
        }
    }
}
