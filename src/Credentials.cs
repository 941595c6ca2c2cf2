/*
 * Handles credentials in three parts. UserCredential holds a user name with a SecureString
 * password and exposes the plain text only inside a callback. Domain_Authentication uses that
 * callback to check the pair against a domain through PrincipalContext. Cred writes, reads,
 * inspects and deletes domain-password entries in the Windows credential store through advapi32,
 * qualifying user names with GLOBALS.DOMAIN_NAME. A pointer from ReadDomainUserCredential must be
 * handed to IsCredentialLocalMachine, which frees it.
 */
using System;
using System.DirectoryServices.AccountManagement;
using System.Runtime.InteropServices;
using System.Security;

namespace valvalio
{
    public class UserCredential
    {
        public UserCredential(string username, SecureString password)
        {
            Username = username;
            Password = password;
        }

        public string Username { get; private set; }

        public SecureString Password { get; private set; }

        /// <summary>
        /// Hands the action the user name and the plain password, which lives only for that call.
        /// </summary>
        public void InsecureAction(Action<string, string> action)
        {
            // The decrypted password is copied to unmanaged memory only here, and the finally
            // block zeroes and frees it even when action throws.
            IntPtr plain = Marshal.SecureStringToGlobalAllocUnicode(Password);
            try
            {
                action(Username, Marshal.PtrToStringUni(plain));
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(plain);
            }
        }
    }

    public class Domain_Authentication
    {
        private readonly UserCredential user;
        private readonly string domain;

        public Domain_Authentication(string username, SecureString password, string domain)
        {
            this.user = new UserCredential(username, password);
            this.domain = domain;
        }

        public bool IsValid()
        {
            bool valid = false;
            using (PrincipalContext context = new PrincipalContext(ContextType.Domain, domain))
            {
                // valid stays false unless ValidateCredentials returns true. The lambda runs
                // before the using block disposes the context, and an exception from it propagates
                // instead of giving false.
                user.InsecureAction((username, password) => valid = context.ValidateCredentials(username, password));
            }
            return valid;
        }
    }

    /// <summary>
    /// The user's domain credentials in the Windows credential store.
    /// </summary>
    public static class Cred
    {
        #region Consts

        private const int CRED_TYPE_DOMAIN_PASSWORD = 2;
        private const int CRED_PERSIST_SESSION = 1;
        private const int CRED_PERSIST_LOCAL_MACHINE = 2;

        #endregion

        #region Native

        /// <summary>
        /// Laid out field by field like the native CREDENTIALW, with LastWritten as a 64-bit
        /// FILETIME. The order and sizes must not change, or CredWrite and PtrToStructure read the
        /// wrong fields.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct CREDENTIAL
        {
            public int Flags;
            public int Type;
            public string TargetName;
            public string Comment;
            public long LastWritten;
            public int CredentialBlobSize;
            public IntPtr CredentialBlob;
            public int Persist;
            public int AttributeCount;
            public IntPtr Attributes;
            public string TargetAlias;
            public string UserName;
        }

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "CredWriteW", SetLastError = true)]
        private static extern bool CredWrite(ref CREDENTIAL credential, int flags);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "CredReadW", SetLastError = true)]
        private static extern bool CredRead(string target, int type, int flags, out IntPtr credential);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, EntryPoint = "CredDeleteW", SetLastError = true)]
        private static extern bool CredDelete(string target, int type, int flags);

        [DllImport("advapi32.dll")]
        private static extern void CredFree(IntPtr buffer);

        #endregion

        #region Methods

        /// <summary>
        /// Saves DOMAIN_NAME\username and the password for target, for this logon session.
        /// </summary>
        public static void AddDomainUserCredential(string target, string username, SecureString password)
        {
            IntPtr blob = Marshal.SecureStringToCoTaskMemUnicode(password);
            try
            {
                // CredentialBlobSize counts UTF-16 bytes without a terminator: a 12-character
                // password gives a 24-byte blob.
                CREDENTIAL credential = new CREDENTIAL
                {
                    Type = CRED_TYPE_DOMAIN_PASSWORD,
                    TargetName = target,
                    UserName = GLOBALS.DOMAIN_NAME + "\\" + username,
                    CredentialBlob = blob,
                    CredentialBlobSize = password.Length * 2,
                    Persist = CRED_PERSIST_SESSION
                };
                // The zeroed free in finally runs after CredWrite returns or throws, so the
                // unmanaged plain copy lasts only for this call.
                CredWrite(ref credential, 0);
            }
            finally
            {
                Marshal.ZeroFreeCoTaskMemUnicode(blob);
            }
        }

        /// <summary>
        /// On true, credential points to a system-allocated buffer that must later go to
        /// IsCredentialLocalMachine, the only method here that frees it. On false, SetLastError
        /// lets Marshal.GetLastWin32Error give the reason.
        /// </summary>
        public static bool ReadDomainUserCredential(string target, out IntPtr credential)
        {
            return CredRead(target, CRED_TYPE_DOMAIN_PASSWORD, 0, out credential);
        }

        /// <summary>
        /// Whether the credential that ReadDomainUserCredential handed out is persisted for the local
        /// machine; frees that credential.
        /// </summary>
        public static bool IsCredentialLocalMachine(IntPtr credential)
        {
            // Persist is copied out before CredFree releases the buffer. The pointer must not be
            // used after this call, so each read credential is passed here once.
            int persist = Marshal.PtrToStructure<CREDENTIAL>(credential).Persist;
            CredFree(credential);
            // Any other Persist value, including the session value that AddDomainUserCredential
            // writes, gives false.
            return persist == CRED_PERSIST_LOCAL_MACHINE;
        }

        public static bool RemoveDomainUserCredential(string target)
        {
            // This also returns false when no entry exists for target, as
            // UnknownTargetReadsAsMissing expects.
            return CredDelete(target, CRED_TYPE_DOMAIN_PASSWORD, 0);
        }

        #endregion
    }
}
