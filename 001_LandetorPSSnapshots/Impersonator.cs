/*
 * Logs on a Windows account with LogonUser and impersonates it on the calling thread. The
 * impersonation context is kept in a thread-static field so that UndoImpersonation on the same
 * thread can revert it. Callers pair the two calls, as DBManager does in try/finally.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace Landetor.PS.Snapshots
{
    /// <summary>
    /// Runs the current thread as a Windows account (DOMAIN\user) until UndoImpersonation.
    /// </summary>
    public static class Impersonator
    {
        private const int LOGON32_LOGON_INTERACTIVE = 2;
        private const int LOGON32_PROVIDER_DEFAULT = 0;

        /// <summary>
        /// Because the field is ThreadStatic, each thread sees only the context it created.
        /// UndoImpersonation on another thread finds null and does nothing.
        /// </summary>
        [ThreadStatic]
        private static WindowsImpersonationContext mobjImpersonationContext;

        public static void ImpersonateValidUser(string userName, string password)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                throw new PlatformNotSupportedException(string.Format("Cannot log on as Windows account '{0}': Windows authentication needs Windows, use SQL authentication here.", userName));
            }

            // For example, corp\svc logs on user svc in domain corp. A name without a backslash
            // uses ".", which means the local account database.
            string[] userParts = userName.Split('\\');
            IntPtr token;
            // Logon type 2 is interactive and provider 0 is the default. On failure, the Win32
            // error code is carried in the exception.
            if (!LogonUser(userParts[userParts.Length - 1], userParts.Length > 1 ? userParts[0] : ".", password, LOGON32_LOGON_INTERACTIVE, LOGON32_PROVIDER_DEFAULT, out token))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error(), string.Format("Cannot log on as Windows account '{0}'.", userName));
            }

            try
            {
                mobjImpersonationContext = WindowsIdentity.Impersonate(token);
            }
            finally
            {
                // The token handle is closed whether or not Impersonate succeeded.
                CloseHandle(token);
            }
        }

        public static void UndoImpersonation()
        {
            if (mobjImpersonationContext != null)
            {
                mobjImpersonationContext.Undo();
                mobjImpersonationContext = null;
            }
        }

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool LogonUser(string lpszUsername, string lpszDomain, string lpszPassword, int dwLogonType, int dwLogonProvider, out IntPtr phToken);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);
    }
}
